/*
 * Holds the blackjack screen's scene references: card lists for the scene and for the dealer's and
 * player's decks and hands, text fields for values, results, bet and condition, and the hit and
 * stand buttons.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class BlackJackManager : MonoBehaviour
{
    public List<HudCard> CardsInScene = new List<HudCard>();

    public List<HudCard> CardsInDealerDeck = new List<HudCard>();
    public List<HudCard> CardsInDealerHand = new List<HudCard>();
    
    public List<HudCard> CardsInPlayerDeck = new List<HudCard>();
    public List<HudCard> CardsInPlayerHand = new List<HudCard>();

    public Text DealertEndResult;
    public Text DealerValue;

    public Text PlayerEndResult;
    public Text PlayerValue;

    public Text BettedValue;

    public Text GameValue;

    public Text Condition;

    public Button HitButton;
    public Button StandButton;
}
