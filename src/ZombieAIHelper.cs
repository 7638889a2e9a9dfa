/*
 * Uses AIHelper's behaviour unchanged, only passing the player to its base.
 */
using UnityEngine;

public class ZombieAIHelper : AIHelper
{
    public ZombieAIHelper(Player player) : base(player) { }
}
