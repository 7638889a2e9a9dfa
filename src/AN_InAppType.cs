/// <summary>
/// Kinds of in-app product, backed by int and numbered 0 to 2.
/// </summary>
public enum AN_InAppType : int
{
	Consumable    = 0,
	NonConsumable = 1,
	Subscription  = 2
}
