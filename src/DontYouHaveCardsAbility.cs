/*
 * Effect ability that draws one card for the user's team, pauses a quarter second, then lets the
 * user's player choose an opposing board guardian to receive Confusion. The choice goes through
 * GameManager's selection prompt and the shared selectedChoice field, which is reset to -1 after
 * it is read.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

[CreateAssetMenu(menuName = "Abilities/Effect/DontYouHaveCards")]
public class DontYouHaveCardsAbility : CardAbilityBase
{
    public override void Activate(CardManager user, GameObject target)
    {
        user.StartCoroutine(DoEffect(user));
    }

    private IEnumerator DoEffect(CardManager user)
    {
        GameManager.instance.DrawCard(user.teamIndex, 1);
        yield return new WaitForSeconds(0.25f);

        int enemyTeamIndex = user.GetOpponentTeamIndex();

        List<CardManager> enemyCards = GameManager.instance.GetAllGuardiansOnBoard(enemyTeamIndex);
        // The draw has already happened when no enemy guardian exists, and the routine ends before
        // actions are blocked.
        if (enemyCards.Count == 0)
        {
            GameManager.instance.ShowGameplayMessage("No enemy Guardian to Confuse.");
            yield break;
        }

        List<string> cardNames = enemyCards.ConvertAll(card => card.card.visualName);

        GameManager.instance.BlockTurnPlayerActions(true);
        GameManager.instance.SyncChoiceSelectionToPlayer(user.teamIndex, cardNames, "Choose a Guardian to Confuse");

        yield return new WaitUntil(() => GameManager.instance.selectedChoice > -1);

        int index = GameManager.instance.selectedChoice;
        GameManager.instance.selectedChoice = -1;

        // An out-of-range index applies no status but still unblocks actions.
        if (index >= 0 && index < enemyCards.Count)
        {
            CardManager target = enemyCards[index];
            target.AddStatus(FirestormIDSystem.CardStatus.Confusion);
            GameManager.instance.ShowGameplayMessage($"{target.card.visualName} was inflicted with Confusion.");
        }

        GameManager.instance.BlockTurnPlayerActions(false);
    }
}
