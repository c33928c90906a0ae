/*
 * Asset holding one enemy's instance settings, plus static helpers that copy such settings field
 * by field and serialize them into a TNet DataNode. Copy writes every listed field from one
 * settings value into another. EnemyInstanceSettingsToDataNode builds a flat node with one named
 * child per setting. The serialized set is smaller than the copied one: nonCombatAnimaton and
 * extraObjects are copied but not written to the node. Both helpers take settings as parameters
 * and do not read the asset's own field.
 */
using UnityEngine;
using TNet;

public class EnemySettings : ScriptableObject
{
    /// <summary>
    /// The settings this asset stores; neither static helper below reads this field, so callers
    /// pass it in explicitly.
    /// </summary>
    public Enemy.EnemyInstanceSettings enemyInstanceSettings;

    /// <summary>
    /// Both parameters are passed by ref, so the assignments land in the caller's copyTo variable
    /// even if the settings type is a struct. Only copyTo is written; copyFrom is left as it was.
    /// Any field added to the settings type must also be added here or it keeps copyTo's old value.
    /// </summary>
    public static void Copy(ref Enemy.EnemyInstanceSettings copyFrom, ref Enemy.EnemyInstanceSettings copyTo)
    {
        copyTo.nonCombatAnimaton = copyFrom.nonCombatAnimaton;
        copyTo.appearance = copyFrom.appearance;
        copyTo.health = copyFrom.health;
        copyTo.overrideSpeed = copyFrom.overrideSpeed;
        copyTo.attackDamageMultiplier = copyFrom.attackDamageMultiplier;
        copyTo.attackSpeedMultiplier = copyFrom.attackSpeedMultiplier;
        copyTo.thrownDamageMultiplier = copyFrom.thrownDamageMultiplier;
        copyTo.enemyReceivedDamageMultiplier = copyFrom.enemyReceivedDamageMultiplier;
        copyTo.extraAttackRange = copyFrom.extraAttackRange;
        copyTo.fireDamageReceivedMultiplier = copyFrom.fireDamageReceivedMultiplier;
        copyTo.extraAttackRange = copyFrom.extraAttackRange;
        copyTo.canBeKnockedDown = copyFrom.canBeKnockedDown;
        copyTo.dropsWeaponOnKnockDown = copyFrom.dropsWeaponOnKnockDown;
        copyTo.bonesCantBreakWhileAlive = copyFrom.bonesCantBreakWhileAlive;
        copyTo.survivesBrainDamage = copyFrom.survivesBrainDamage;
        copyTo.attackPlayerFirst = copyFrom.attackPlayerFirst;
        copyTo.canPickUpWeapons = copyFrom.canPickUpWeapons;
        copyTo.emotionalState = copyFrom.emotionalState;
        copyTo.addPowerOnDeath = copyFrom.addPowerOnDeath;
        copyTo.ragdolledAtStart = copyFrom.ragdolledAtStart;
        copyTo.targetsTargetThis = copyFrom.targetsTargetThis;
        copyTo.swingEverySeconds = copyFrom.swingEverySeconds;
        copyTo.stopChasingPlayerAfterTime = copyFrom.stopChasingPlayerAfterTime;
        copyTo.boxer = copyFrom.boxer;
        copyTo.boxerGloves = copyFrom.boxerGloves;
        copyTo.explodeOnHits = copyFrom.explodeOnHits;
        copyTo.extraObjects = copyFrom.extraObjects;
        copyTo.faction = copyFrom.faction;
    }

    /// <summary>
    /// Takes the settings by value and returns a new node whose children are keyed by the field
    /// names, so a reader looks settings up by those exact strings. Enums are flattened to text or
    /// numbers first, since the node stores plain values.
    /// </summary>
    public static DataNode EnemyInstanceSettingsToDataNode(Enemy.EnemyInstanceSettings instanceSettings)
    {
        DataNode node = new DataNode();
        
        // Appearance is stored as its ToString name text rather than as a number.
        node.AddChild("appearance", instanceSettings.appearance.ToString());
        node.AddChild("health", instanceSettings.health);
        node.AddChild("overrideSpeed", instanceSettings.overrideSpeed);
        node.AddChild("attackDamageMultiplier", instanceSettings.attackDamageMultiplier);
        node.AddChild("attackSpeedMultiplier", instanceSettings.attackSpeedMultiplier);
        node.AddChild("attackSpeedMultiplier", instanceSettings.attackSpeedMultiplier);
        node.AddChild("thrownDamageMultiplier", instanceSettings.thrownDamageMultiplier);
        node.AddChild("enemyReceivedDamageMultiplier", instanceSettings.enemyReceivedDamageMultiplier);
        node.AddChild("extraAttackRange", instanceSettings.extraAttackRange);
        node.AddChild("fireDamageReceivedMultiplier", instanceSettings.fireDamageReceivedMultiplier);
        node.AddChild("canBeKnockedDown", instanceSettings.canBeKnockedDown);
        node.AddChild("dropsWeaponOnKnockDown", instanceSettings.dropsWeaponOnKnockDown);
        node.AddChild("bonesCantBreakWhileAlive", instanceSettings.bonesCantBreakWhileAlive);
        node.AddChild("survivesBrainDamage", instanceSettings.survivesBrainDamage);
        node.AddChild("attackPlayerFirst", instanceSettings.attackPlayerFirst);
        node.AddChild("canPickUpWeapons", instanceSettings.canPickUpWeapons);       
        // The emotional state is stored as its underlying integer; for example, an enum member
        // whose value is 2 is written as 2.
        node.AddChild("emotionalState", (int)instanceSettings.emotionalState);
        node.AddChild("ragdolledAtStart", instanceSettings.ragdolledAtStart);
        node.AddChild("addPowerOnDeath", instanceSettings.addPowerOnDeath);
        node.AddChild("targetsTargetThis", instanceSettings.targetsTargetThis);
        node.AddChild("swingEverySeconds", instanceSettings.swingEverySeconds);
        node.AddChild("stopChasingPlayerAfterTime", instanceSettings.stopChasingPlayerAfterTime);
        node.AddChild("boxer", instanceSettings.boxer);
        node.AddChild("boxerGloves", instanceSettings.boxerGloves);
        node.AddChild("explodeOnHits", instanceSettings.explodeOnHits);
        // Faction is added as is, without the string or int conversion used for appearance and
        // emotionalState.
        node.AddChild("faction", instanceSettings.faction);
        return node;
    }
}
