using UnityEngine;

// Using this for AI trading cards.

public class AICards {
	
	protected Player _player;
	
	public AICards( Player player ) {
		_player = player;
	}
	
	/// <summary>
	/// Keeps the given value with a random weight; subclasses weigh trades.
	/// </summary>
	public virtual AIParam<bool> GetTradeCards( bool doTrade, params object[] args ) { return new AIParam<bool>( doTrade, Random.value ); }
}
