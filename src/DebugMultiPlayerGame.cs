/*
 * Draws an on-screen debug panel for multiplayer games with Unity's immediate-mode GUI. Each OnGUI
 * call refreshes the two singleton references, then CreateLayout draws a row of tab buttons, and
 * the selected tab index picks RenderGames or RenderCurrentGame. Both tabs build rows as lists of
 * strings and pass them to DrawRow. DrawRow turns strings that match GameActions into buttons,
 * which it routes to the data manager, and draws the rest as labels. Nothing below
 * base.CreateLayout is drawn unless the data manager exists and the base class's RenderItem is
 * true.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;


public class DebugMultiPlayerGame : PSGenericItem
{
    private MultiplayerGameDataManager _gameDataManager;
    private  StateMachine.StateMachineManager _stateManager;
    public void OnGUI()
    {
        // Both references are read again on every GUI event rather than cached once, so the panel
        // picks up the singletons as soon as they exist.
        _gameDataManager = MultiplayerGameDataManager.instance;
        _stateManager = StateMachine.StateMachineManager.Instance;
        CreateLayout();
    }

    private List<string> tabs = new List<string>()
    {
        "Games",
        "CurrentGame"
    };
    /// <summary>
    /// A value of -1 selects no tab, so only the tab buttons show until one is pressed; 0 and 1
    /// follow the order of the tabs list.
    /// </summary>
    private int tabSelected = -1;
    private Vector2 _scrollPosition = new Vector2(0, 400);

    /// <summary>
    /// A row cell whose text equals one of these becomes a button in DrawRow instead of a label,
    /// and that text is passed to ApplyDebugAction.
    /// </summary>
    private List<string> GameActions = new List<string>()
    {
        "Start",
        "Resign",
        "PassTurn",
        "PlayMove"
    };
    public override void CreateLayout()
    {
        base.CreateLayout();

        if (_gameDataManager != null && RenderItem)
        {
            GUILayout.BeginHorizontal();
            // i tracks the position in tabs, so pressing "Games" sets 0 and "CurrentGame" sets 1,
            // matching the switch cases below.
            var i = 0;
            foreach (var tab in tabs)
            {
                if (GUILayout.Button(tab,GUILayout.Width(300),GUILayout.Height(100)))
                {
                    tabSelected = i;
                }
                i++;
            }
            GUILayout.EndHorizontal();
            GUILayout.Space(10);
            GUILayout.BeginScrollView(new Vector2(0, Screen.height-350),GUILayout.Width(Screen.width),GUILayout.Height(Screen.height-350));
            switch (tabSelected)
            {
                case 0:
                    RenderGames();
                    break;
                case 1:
                    RenderCurrentGame();
                    break;
            }
            GUILayout.EndScrollView();
        }
    }

    private void RenderCurrentGame()
    {
        GUILayout.BeginVertical();

        if (_gameDataManager != null && _stateManager != null && _stateManager.CurrentlyPlayedGame != null)
        {
            var game = _stateManager.CurrentlyPlayedGame;
            GUILayout.BeginVertical();
            //GameId, Type, Status , Actions
            List<string> rowData = new List<string>();
            // The cells are game id, current player's status, player id and opponent id; DrawRow
            // gets no game here, so this row never shows buttons.
            rowData.Add(game.GameId);
            rowData.Add((game.CurrentPlayer.GameStatus).ToString());
            rowData.Add(game.CurrentPlayer.PlayerId);
            rowData.Add(game.OpponentPlayer.PlayerId);
            DrawRow(rowData);
            
            GUILayout.Space(5);
            GUILayout.BeginHorizontal();
            if (GUILayout.Button("Simulate Opponent Move",GUILayout.Width(300),GUILayout.Height(100)))
            {
                // Both buttons pass the same action and the value 1; only the player type differs.
                _gameDataManager.SimulateMove(MultiPlayerGame.PlayerType.OPPONENT,PSConstants.NetworkAction.MOVE_ACTION_PLAY, 1);
            }
            if (GUILayout.Button("Simulate Player Move",GUILayout.Width(300),GUILayout.Height(100)))
            {
                _gameDataManager.SimulateMove(MultiPlayerGame.PlayerType.PLAYER,PSConstants.NetworkAction.MOVE_ACTION_PLAY, 1);
            }
            GUILayout.EndHorizontal();
            
          
            GUILayout.EndVertical();
        }
        GUILayout.Label("No Game currently being played");
        GUILayout.EndVertical();
        
    }
    private void RenderGames()
    {
        // The returned position is stored so the scroll offset carries over between GUI events; it
        // starts at (0, 400).
        _scrollPosition = GUILayout.BeginScrollView(_scrollPosition,GUILayout.Width(Screen.width),GUILayout.Height(Screen.height-400));
        GUILayout.BeginHorizontal();
        if (GUILayout.Button("Create New Game",GUILayout.Width(300),GUILayout.Height(100)))
        {
            // The debug game is created with fixed arguments, so each press requests another game
            // with the same values.
            _gameDataManager.CreateDebugGame("debugplayer1","121212","pvp");
        }
        GUILayout.EndHorizontal();
        // In the header row DrawRow gets no game, and "Action" is not in GameActions, so every
        // cell is drawn as a label.
        List<string> rowData = new List<string>();
        rowData.Add("GameId");
        rowData.Add("GameType");
        rowData.Add("GameStatus");
        rowData.Add("PlayerId");
        rowData.Add("OpponentId");
        rowData.Add("Action");
        DrawRow(rowData);

        if (_gameDataManager != null && _gameDataManager.MpGameDictionary != null)
        {
            foreach (var pair in _gameDataManager.MpGameDictionary)
            {
                var games = pair.Value;
                // Games under OPEN_GAMES are left out; every other list type is drawn, with its
                // key shown in the type column.
                if (pair.Key == MultiplayerGameDataManager.MpListType.OPEN_GAMES)
                {
                    continue;
                }
                // The loop runs over a copy of the list, so it does not depend on the list staying
                // unchanged while an action button runs.
                foreach (var game in games.ToList())
                {
                    //GameId, Type, Status , Actions
                    rowData = new List<string>();
                    rowData.Add(game.GameId);
                    rowData.Add(pair.Key.ToString());
                    rowData.Add((game.CurrentPlayer.GameStatus).ToString());
                    rowData.Add(game.CurrentPlayer.PlayerId);
                    rowData.Add(game.OpponentPlayer.PlayerId);
                    // The sixth cell, "Start", is in GameActions, so DrawRow shows it as a button
                    // that applies the Start action to this game.
                    rowData.Add("Start");
                    DrawRow(rowData,game);
                }
            }
        }
     
        GUILayout.EndScrollView();
        
    }

    private void DrawRow(List<string> rowData,MultiPlayerGame game = null)
    {
        // Action strings are gathered first and drawn after all the labels, so buttons sit at the
        // right end of the row.
        List<string> actions = new List<string>();
        GUILayout.BeginHorizontal();
        foreach (var data in rowData)
        {
            // Matching is by exact text, so any cell equal to an action name is treated as an
            // action.
            if (GameActions.Contains(data))
            {
                actions.Add(data);
            }
            else
            {
                GUILayout.Label(data,GUILayout.Width(200),GUILayout.Height(200));
                GUILayout.Space(2);
            }
        }
        // Without a game, the collected actions are dropped and no buttons are drawn.
        if (game != null)
        {
            foreach (var action in actions)
            {
                if (GUILayout.Button(action,GUILayout.Width(200),GUILayout.Height(100)))
                {
                    _gameDataManager.ApplyDebugAction(action,game);
                }
                GUILayout.Space(2);
            }
        }
        
        GUILayout.EndHorizontal();
        
    }
}
