/*
 * Checks and spends arrows for archer abilities. It draws from an equipped quiver when that quiver
 * holds ammo of the weapon's type, and otherwise from the player's inventory. TryResolve picks one
 * ammo stack and records which quiver, if any, stores it. GetSameArrowStacks then gathers that
 * stack and the other usable stacks of the same prefab from the same source. HasEnough is the
 * check that spends nothing, TryConsume spends the cost across those stacks, and TryPayForAttack
 * spends it, hands the ammo to the Attack and starts the cooldown.
 */
using UnityEngine;

namespace Vikings_Archer;

/// <summary>
/// Holds the resolved ammo item, the quiver that stores it (null when it is taken from the player
/// inventory) and the projectile prefab read from the ammo's own attack data.
/// </summary>
internal sealed class AbilityAmmoContext
{
    internal readonly ItemDrop.ItemData Ammo;
    internal readonly GameObject ProjectilePrefab;
    internal readonly QuiverItemData Quiver;

    internal AbilityAmmoContext(ItemDrop.ItemData ammo, QuiverItemData quiver)
    {
        Ammo = ammo;
        Quiver = quiver;
        // The null-conditionals make ammo without shared or attack data give a null prefab instead
        // of throwing; callers that need a projectile treat that as no ammo.
        ProjectilePrefab = ammo.m_shared?.m_attack?.m_attackProjectile;
    }

    /// <summary>
    /// Hit noise only counts when the ammo has a projectile prefab, so ammo without one adds 0 to
    /// the attack's own noise.
    /// </summary>
    internal float HitNoise => ProjectilePrefab != null
        ? Ammo.m_shared.m_attack.m_attackHitNoise : 0f;
}

internal static class AbilityAmmo
{
    private const string NoArrowsToken = "$varcher_no_arrows";
    private const string NotEnoughArrowsToken = "$varcher_not_enough_arrows";

    internal static bool HasEnough(Player player, ItemDrop.ItemData weapon, int amount,
        bool requireProjectile, bool showMessage)
    {
        // A weapon that declares no ammo type needs no arrows, so this check passes without
        // looking at any inventory.
        if (string.IsNullOrWhiteSpace(weapon.m_shared.m_ammoType))
            return true;
        if (!TryResolve(player, weapon, requireProjectile, out AbilityAmmoContext context))
        {
            if (showMessage)
                player.Message(MessageHud.MessageType.Center, NoArrowsToken);
            return false;
        }
        // The total covers every matching stack from the same source, and the cost is raised to at
        // least 1. For example, a cost of 3 with stacks of 2 and 5 gives a total of 7 and passes,
        // while a cost of 0 still needs one arrow.
        if (CountStacks(GetSameArrowStacks(player, context)) < Mathf.Max(1, amount))
        {
            if (showMessage)
                player.Message(MessageHud.MessageType.Center, NotEnoughArrowsToken);
            return false;
        }
        return true;
    }

    internal static bool TryConsume(Player player, ItemDrop.ItemData weapon, int amount,
        bool requireProjectile, out AbilityAmmoContext context)
    {
        amount = Mathf.Max(1, amount);
        if (!TryResolve(player, weapon, requireProjectile, out context))
        {
            player.Message(MessageHud.MessageType.Center, NoArrowsToken);
            return false;
        }

        // The resolved stack is first in the list, so it is drained before the other stacks.
        var stacks = GetSameArrowStacks(player, context);
        if (CountStacks(stacks) < amount)
        {
            player.Message(MessageHud.MessageType.Center, NotEnoughArrowsToken);
            return false;
        }

        // Worked example: a cost of 5 with stacks of 3 and 4 takes 3 from the first (2 left), then
        // 2 from the second, and breaks at 0.
        int remaining = amount;
        foreach (ItemDrop.ItemData stack in stacks)
        {
            int take = Mathf.Min(remaining, stack.m_stack);
            if (take <= 0)
                continue;
            if (!RemoveFromSource(player, context, stack, take))
                return false;
            remaining -= take;
            if (remaining <= 0)
                break;
        }
        return true;
    }

    /// <summary>
    /// Arrows are spent before the cooldown starts. On success the ammo goes both to the caller's
    /// ammoItem and to attack.m_ammoItem; on failure ammoItem is set to null and no cooldown
    /// starts.
    /// </summary>
    internal static bool TryPayForAttack(Attack attack, Player player, ItemDrop.ItemData weapon,
        int arrowCost, bool requireProjectile, AbilityCooldown cooldown, float cooldownSeconds,
        ref ItemDrop.ItemData ammoItem, out AbilityAmmoContext context)
    {
        if (!TryConsume(player, weapon, arrowCost, requireProjectile, out context))
        {
            ammoItem = null;
            return false;
        }
        ammoItem = context.Ammo;
        attack.m_ammoItem = context.Ammo;
        cooldown.Start(player, weapon, cooldownSeconds);
        return true;
    }

    /// <summary>
    /// Looks in this order: ammo of the weapon's type in an equipped quiver, then the player's
    /// equipped ammo, then the first inventory ammo of that type. Inventory ammo must also pass
    /// CanUseArrow, and the quiver that stores it (from TryGetOwnerOfStoredItem) becomes the
    /// context's quiver, which decides where RemoveFromSource takes arrows from.
    /// </summary>
    private static bool TryResolve(Player player, ItemDrop.ItemData weapon, bool requireProjectile,
        out AbilityAmmoContext context)
    {
        context = null;
        string ammoType = weapon.m_shared.m_ammoType;
        if (string.IsNullOrWhiteSpace(ammoType))
            return false;

        if (QuiverAmmo.TryFindEquippedQuiverAmmo(player, ammoType, true, out QuiverItemData quiver,
            out ItemDrop.ItemData quiverAmmo))
        {
            context = new AbilityAmmoContext(quiverAmmo, quiver);
            // When a projectile is required, ammo without a prefab counts as missing even though a
            // context was built.
            return !requireProjectile || context.ProjectilePrefab != null;
        }

        Inventory inventory = player.GetInventory();
        if (inventory == null)
            return false;
        ItemDrop.ItemData ammo = player.GetAmmoItem();
        // Equipped ammo that has left the inventory, or whose type differs from the weapon's, is
        // dropped so the type search below is used instead.
        if (ammo != null && (!inventory.ContainsItem(ammo) || ammo.m_shared.m_ammoType != ammoType))
            ammo = null;
        ammo ??= inventory.GetAmmoItem(ammoType, null);
        if (ammo == null || !VikingsArcherQuiverAPI.CanUseArrow(ammo))
            return false;
        QuiverItemData.TryGetOwnerOfStoredItem(ammo, out QuiverItemData owner);
        context = new AbilityAmmoContext(ammo, owner);
        return !requireProjectile || context.ProjectilePrefab != null;
    }

    private static int CountStacks(System.Collections.Generic.List<ItemDrop.ItemData> stacks)
    {
        int total = 0;
        foreach (ItemDrop.ItemData stack in stacks)
            total += stack.m_stack;
        return total;
    }

    /// <summary>
    /// Always returns the resolved stack, and returns only that stack when its prefab name is
    /// empty. It searches the quiver's inventory if the context has a quiver, else the player
    /// inventory. It skips the resolved stack itself so it is not counted twice, and also skips
    /// empty stacks, other prefabs and arrows that fail CanUseArrow.
    /// </summary>
    private static System.Collections.Generic.List<ItemDrop.ItemData> GetSameArrowStacks(
        Player player, AbilityAmmoContext context)
    {
        var result = new System.Collections.Generic.List<ItemDrop.ItemData> { context.Ammo };
        string prefabName = QuiverItemData.GetPrefabName(context.Ammo);
        if (prefabName.Length == 0)
            return result;

        System.Collections.Generic.List<ItemDrop.ItemData> source = context.Quiver != null
            ? context.Quiver.Inventory.GetAllItems()
            : player.GetInventory()?.GetAllItems();
        if (source == null)
            return result;

        foreach (ItemDrop.ItemData stack in source)
        {
            if (stack == null || stack == context.Ammo || stack.m_stack <= 0)
                continue;
            if (QuiverItemData.GetPrefabName(stack) != prefabName)
                continue;
            if (!VikingsArcherQuiverAPI.CanUseArrow(stack))
                continue;
            result.Add(stack);
        }
        return result;
    }

    private static bool RemoveFromSource(Player player, AbilityAmmoContext context,
        ItemDrop.ItemData stack, int amount)
    {
        // Quiver-held arrows are removed through the quiver's own storage, and the rest through
        // the player inventory; with no inventory the removal reports false.
        if (context.Quiver != null)
            return context.Quiver.TryRemoveStoredItem(stack, amount);
        Inventory inventory = player.GetInventory();
        return inventory != null && inventory.RemoveItem(stack, amount);
    }
}
