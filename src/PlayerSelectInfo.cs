/*
 * Serializable per-player selection: player kind, palette index resolved through Config.colors,
 * and bot type and skill.
 */
using UnityEngine;

[System.Serializable]
public class PlayerSelectInfo : PhotonUser
{
	public enum eType {human, robot, online};

	public eType type;
    public int idxColor;
	public AI.Type botType;
	public AI.Difficulty botSkill = AI.Difficulty.medium;

	public Color color
	{
		get { return Config.colors [idxColor]; }
	}
}
