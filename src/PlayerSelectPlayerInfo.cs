/*
 * Describes one player slot in player selection: its kind, its colour index, and its bot AI
 * settings.
 */
using UnityEngine;

public class PlayerSelectPlayerInfo : PhotonUser{

	public enum eType {
		human,
		robot,
		online
	}
	
	public eType type;
	
	public int idxColor;
	public Color color{ get { return Config.colors[idxColor]; }}
	
	public AI.Type botType;
	public AI.Difficulty botSkill = AI.Difficulty.medium;
	
}
