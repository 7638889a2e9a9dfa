/*
 * Subclasses AIHelper unchanged, only passing the player to the base constructor.
 */
using UnityEngine;

public class ZombieHumanAIHelper : AIHelper {
    public ZombieHumanAIHelper(Player player): base(player){ }
}
