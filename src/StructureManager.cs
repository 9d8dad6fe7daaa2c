/*
 * Tracks one team structure's health, kept between 0 and maxHealth, and after each change sends
 * the value to GameManager for syncing and the UI; damage also runs the win check and plays an
 * effect.
 */
using UnityEngine;

public class StructureManager : MonoBehaviour
{
    public int teamIndex;
    public int structureIndex;

    public int maxHealth = 100;
    public int currentHealth = 100;

    public ParticleSystem damageEffect;

    int emptyDeckDamage = 1;


    public void TakeDamage(float damage)
    {
        // Fractional damage is cut toward zero before subtracting, so 2.9 removes 2.
        currentHealth -= (int)damage;
        currentHealth = Mathf.Max(0, currentHealth);

        Debug.Log($"{gameObject.name} took {damage} damage! Current health: {currentHealth}");

        GameManager.instance.SyncStructureHealth(teamIndex, structureIndex, currentHealth);
        GameManager.instance.UpdateStructureHealthUI(GameManager.instance.allTeams[teamIndex]);

        GameManager.instance.CheckForWinCondition();

        damageEffect.Play();
    }

    public void TakeEmptyDeckDamage()
    {
        TakeDamage(emptyDeckDamage);
        // Each call doubles the next empty-deck hit on this structure: 1, then 2, then 4, then 8.
        emptyDeckDamage *= 2;
    }

    public void ReceiveHeal(float amount)
    {
        currentHealth += (int)amount;
        currentHealth = Mathf.Min(currentHealth, maxHealth);
        
        GameManager.instance.SyncStructureHealth(teamIndex, structureIndex, currentHealth);
        GameManager.instance.UpdateStructureHealthUI(GameManager.instance.allTeams[teamIndex]);
    }
}
