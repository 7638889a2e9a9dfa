/// <summary>
/// Encryption mode values, plus byte keys that name encryption parameters.
/// </summary>
public enum EncryptionMode
{
	PayloadEncryption = 0,
	DatagramEncryption = 10
}

public static class EncryptionDataParameters
{
	public const byte Mode       = 0;
	public const byte Secret1    = 1;
	public const byte Secret2    = 2;
}
