/*
 * Home-list row offering the match of the day. A tap logs the action, starts a match-of-the-day
 * game against the stored opponent, and raises panel removal by the MOTD's RefId. Init fills the
 * reward label.
 */
using DG.Tweening;
using System;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class MotdPanel : MovePanel
{
    [Space(20)]
    [Header("GAMEOBJECT REFERENCES")]
    [SerializeField] WELREREN.WELRERENText motdRewardText;

    public override void OnPanelButtonClicked()
    {
        Track.TrackCounter("main", "footer", "game", "motd");
        MultiPlayerGame.CreateNewGame(_oppProfileData, MultiPlayerGame.GameType.MATCH_OF_THE_DAY);
        GameEvents.RaiseOnGamePanelDestroyed(_motd.RefId);
    }

    public override void InitPanel()
    {
        StringBuilder motdRewardTextString = new StringBuilder("%REWARD% coins");
        // The placeholder is always replaced with a fixed 20, giving "20 coins".
        motdRewardTextString.Replace("%REWARD%", 20.ToString());
        motdRewardText.text = motdRewardTextString.ToString();
    }
}
