/*
 * Manages one section of the game list. It loads panel prefabs from the prefab bundle on first use
 * and instantiates one panel per game under panelContainer. A static map from game id, or MotD
 * RefId, to panel means that creating a panel for an id first destroys the id's existing panel in
 * whichever container holds it. Awake subscribes to panel-destroyed events, which drop map
 * entries, and to list-repopulation events, which refresh panel timers; OnDestroy unsubscribes.
 * The header shows a count based on panelContainer's children.
 */
using System;
using System.Collections.Generic;
using System.Text;
using WELREREN;
using UnityEngine;

public class MovePanelContainer : MonoBehaviour
{
    private readonly string YOUR_MOVE_PANEL = "YourMovePanel";
    private readonly string THEIR_MOVE_PANEL = "TheirMovePanel";
    private readonly string RESULT_GAME_PANEL = "ResultGamePanel";
    private readonly string COMPLETED_GAME_PANEL = "CompletedGamePanel";
    private readonly string ACCEPT_DECLINE_GAME_PANEL = "AcceptDeclinePanel";
    private readonly string MOTD_PANEL = "MotdPanel";

    [Space] [Header("GAMEOBJECT REFERENCES")] [SerializeField]
    private WELRERENText headerText;

    [SerializeField] private Transform panelContainer;


    [Space] [Header("PREFAB REFERENCES")]
    private GameObject yourMovePanelPrefab;

    private GameObject theirMovePanelPrefab;
    private GameObject resultGamePanelPrefab;
    private GameObject completedGamePanelPrefab;
    private GameObject acceptDeclineGamePanelPrefab;
    private GameObject motdPanelPrefab;


    //static vars
    static private Dictionary<string, GameObject> gameIdPanelMap = new Dictionary<string, GameObject>();

    public Transform PanelContainer => panelContainer;


    //Property Getters
    private GameObject YourMovePanelPrefabGetter
    {
        // Loads the prefab once and caches it. A failed load leaves the field null, so the next
        // access tries again; the other getters below work the same way.
        get
        {
            if (yourMovePanelPrefab == null)
            {
                yourMovePanelPrefab = (GameObject)WordOnAssetLoader.LoadAsset(yourMovePanelPrefab,
                    PSAssetLoader.AssetTypes.ASSET_TYPE_GAMEOBJECT, YOUR_MOVE_PANEL, assetBundleName: "prefabbundle");
            }

            return yourMovePanelPrefab;
        }
    }


    private GameObject TheirMovePanelPrefabGetter
    {
        get
        {
            if (theirMovePanelPrefab == null)
            {
                theirMovePanelPrefab = (GameObject)WordOnAssetLoader.LoadAsset(theirMovePanelPrefab,
                    PSAssetLoader.AssetTypes.ASSET_TYPE_GAMEOBJECT, THEIR_MOVE_PANEL, assetBundleName: "prefabbundle");
            }

            return theirMovePanelPrefab;
        }
    }


    private GameObject ResultGamePanelPrefabGetter
    {
        get
        {
            if (resultGamePanelPrefab == null)
            {
                resultGamePanelPrefab = (GameObject)WordOnAssetLoader.LoadAsset(resultGamePanelPrefab,
                    PSAssetLoader.AssetTypes.ASSET_TYPE_GAMEOBJECT, RESULT_GAME_PANEL, assetBundleName: "prefabbundle");
            }

            return resultGamePanelPrefab;
        }
    }

    private GameObject CompletedGamePanelPrefabGetter
    {
        get
        {
            if (completedGamePanelPrefab == null)
            {
                completedGamePanelPrefab = (GameObject)WordOnAssetLoader.LoadAsset(completedGamePanelPrefab,
                    PSAssetLoader.AssetTypes.ASSET_TYPE_GAMEOBJECT, COMPLETED_GAME_PANEL, assetBundleName: "prefabbundle");
            }

            return completedGamePanelPrefab;
        }
    }

    private GameObject AcceptDeclineGamePanelPrefabGetter
    {
        get
        {
            if (acceptDeclineGamePanelPrefab == null)
            {
                acceptDeclineGamePanelPrefab = (GameObject)WordOnAssetLoader.LoadAsset(acceptDeclineGamePanelPrefab,
                    PSAssetLoader.AssetTypes.ASSET_TYPE_GAMEOBJECT, ACCEPT_DECLINE_GAME_PANEL, assetBundleName: "prefabbundle");
            }

            return acceptDeclineGamePanelPrefab;
        }
    }


    private GameObject MotdPanelPrefabGetter {
    
        get
        {
            if (motdPanelPrefab == null)
            {
                motdPanelPrefab = (GameObject)WordOnAssetLoader.LoadAsset(motdPanelPrefab,
                    PSAssetLoader.AssetTypes.ASSET_TYPE_GAMEOBJECT, MOTD_PANEL, assetBundleName: "prefabbundle");
            }

            return motdPanelPrefab;
        }
    
    }
    /// <summary>
    /// Subscribed here and removed in OnDestroy so neither event reaches this container after it is
    /// destroyed.
    /// </summary>
    private void Awake()
    {
        GameEvents.onGamePanelDestroyed += RemoveEntryFromIdPanelMap;
        HomeScreen.OnListRepopulationComplete += UpdateTimer;
    }

    /// <summary>
    /// args[0] selects the path. A MatchOfTheDay uses the MotD prefab keyed by its RefId, and a
    /// MultiPlayerGame is keyed by GameId with the prefab chosen from args[1].
    /// </summary>
    public void CreateYourMovePanel(params object[] args)
    {
        GameObject curPanelPrefab = null;
        if (args[0] is MatchOfTheDay)
        {
            curPanelPrefab = MotdPanelPrefabGetter;
            var motd = (MatchOfTheDay)args[0];

            // Drops any panel this id already has in any container, so each id maps to at most one
            // live panel.
            RemoveEntryFromIdPanelMap(motd.RefId);
            //enable panel container if it is disabled
            if (panelContainer.childCount == 0)
                gameObject.SetActive(true);

            //instantiate new panel
            GameObject newPanel = Instantiate(curPanelPrefab, panelContainer, false);

            MovePanel mpPanel = newPanel.GetComponent<MovePanel>();
            mpPanel.Init(motd);

            // The removal above guarantees the id is free, so this call always registers the panel
            // and refreshes the header.
            AddEnrtyInGameIdPanelMap(motd.RefId, newPanel);
        }
        else if (args[0] is MultiPlayerGame)
        {
            // A MovePanelType of AcceptDeclinePanel selects the accept/decline prefab, and every
            // other type selects the your-move prefab.
            if (args[1] is MovePanelType)
            {
                MovePanelType mpType = (MovePanelType)args[1];
                curPanelPrefab = mpType == MovePanelType.AcceptDeclinePanel ? AcceptDeclineGamePanelPrefabGetter : YourMovePanelPrefabGetter;
            }

            var mpGame = (MultiPlayerGame)args[0];

            RemoveEntryFromIdPanelMap(mpGame.GameId);
            //enable panel container if it is disabled
            if (panelContainer.childCount == 0)
                gameObject.SetActive(true);

            //instantiate new panel
            GameObject newPanel = Instantiate(curPanelPrefab, panelContainer, false);

            MovePanel mpPanel = newPanel.GetComponent<MovePanel>();
            mpPanel.Init(mpGame);

            AddEnrtyInGameIdPanelMap(mpGame.GameId, newPanel);
        }
    }

    public void CreateTheirMovePanel(MultiPlayerGame mpGame)
    {
        RemoveEntryFromIdPanelMap(mpGame.GameId);
        //enable panel container if it is disabled
        if (panelContainer.childCount == 0)
            gameObject.SetActive(true);

        //instantiate new panel
        GameObject newPanel = Instantiate(TheirMovePanelPrefabGetter, panelContainer, false);

        MovePanel mpPanel = newPanel.GetComponent<MovePanel>();
        // The container transform is passed along, but Init reads only the game.
        mpPanel.Init(mpGame, panelContainer);

        AddEnrtyInGameIdPanelMap(mpGame.GameId, newPanel);
    }


    
    

    public void CreateResultGamePanel(MultiPlayerGame mpGame)
    {
        RemoveEntryFromIdPanelMap(mpGame.GameId);
        //enable panel container if it is disabled
        if (panelContainer.childCount == 0)
            gameObject.SetActive(true);

        //instantiate new panel
        GameObject newPanel = Instantiate(ResultGamePanelPrefabGetter, panelContainer, false);

        MovePanel mpPanel = newPanel.GetComponent<MovePanel>();
        mpPanel.Init(mpGame, panelContainer);

        AddEnrtyInGameIdPanelMap(mpGame.GameId, newPanel);
    }


    public void CreateCompletedGamePanel(MultiPlayerGame mpGame)
    {
        RemoveEntryFromIdPanelMap(mpGame.GameId);
        //enable panel container if it is disabled
        if (panelContainer.childCount == 0)
            gameObject.SetActive(true);

        //instantiate new panel
        GameObject newPanel = Instantiate(CompletedGamePanelPrefabGetter, panelContainer, false);

        MovePanel mpPanel = newPanel.GetComponent<MovePanel>();
        mpPanel.Init(mpGame, panelContainer);

        AddEnrtyInGameIdPanelMap(mpGame.GameId, newPanel);

    }


    /// <summary>
    /// The header is refreshed only when a new id is added. By then the panel is already a child of
    /// panelContainer, so the count includes it.
    /// </summary>
    private void AddEnrtyInGameIdPanelMap(string gameId, GameObject panel)
    {
        if (!gameIdPanelMap.ContainsKey(gameId))
        {
            gameIdPanelMap[gameId] = panel;
            MovePanelType type = panel.GetComponent<MovePanel>().MovePanelType;
            InitHeaderText(type);
        }
    }


    /// <summary>
    /// The count is panelContainer.childCount at call time; for example, with 3 panels the header
    /// reads Your moves (3):. Completed panels get a fixed Top 10 results label with no count, and
    /// any other type leaves the header empty.
    /// </summary>
    public void InitHeaderText(MovePanelType type)
    {
        StringBuilder text = new StringBuilder();
        switch (type)
        {
            case MovePanelType.YourMovePanel:
            case MovePanelType.AcceptDeclinePanel:
            case MovePanelType.MotdPanel:
                text.Append("Your moves");
                text.Append(' ');
                text.Append('(');
                text.Append(panelContainer.childCount);
                text.Append(')');
                text.Append(':');
                break;
            case MovePanelType.TheirMovePanel:
                text.Append("Their moves");
                text.Append(' ');
                text.Append('(');
                text.Append(panelContainer.childCount);
                text.Append(')');
                text.Append(':');
                break;
            case MovePanelType.ResultPanel:
                text.Append("Results");
                text.Append(' ');
                text.Append('(');
                text.Append(panelContainer.childCount);
                text.Append(')');
                text.Append(':');
                break;
            case MovePanelType.CompletedPanel:
                text.Append("Top 10 results");
                break;

        }

        headerText.text = text.ToString();
    }

    /// <summary>
    /// Null or empty ids are ignored. A panel Unity has already destroyed compares equal to null,
    /// so its stale entry is simply dropped without raising the removal event.
    /// </summary>
    private void RemoveEntryFromIdPanelMap(string gameId)
    {
        if(String.IsNullOrEmpty(gameId)) return;

        if (gameIdPanelMap.TryGetValue(gameId, out GameObject panel) && panel != null)
        {
            MovePanelType type = panel.GetComponent<MovePanel>().MovePanelType;
            // Detaching before Destroy makes panelContainer.childCount drop immediately, because
            // Destroy only takes effect at the end of the frame. The header count and the
            // empty-container checks rely on this.
            panel.transform.SetParent(null);
            Destroy(panel);
            gameIdPanelMap.Remove(gameId);
            HomeScreen.RaiseOnSuccessfullPanelRemoval(type);
        }
        else
        {
            gameIdPanelMap.Remove(gameId);
        }
    }

    /// <summary>
    /// Walks every panel in the shared map, across all containers, and refreshes the age label on
    /// your-move and their-move panels. Other panel types have neither component and are skipped.
    /// </summary>
    private static void UpdateTimer()
    {
        foreach (var pair in gameIdPanelMap)
        {
            if (pair.Value == null)
                continue;
            YourMovePanel yourMovePanel = pair.Value.GetComponent<YourMovePanel>();
            if (yourMovePanel != null)
            {
                yourMovePanel.UpdateTime();
            }

            TheirMovePanel theirMovePanel = pair.Value.GetComponent<TheirMovePanel>();
            if (theirMovePanel != null)
            {
                theirMovePanel.UpdateTime();
            }
        }
    }


    /// <summary>
    /// Shows a border under every panel except the last in sibling order. For example, with 3
    /// children, indexes 0 and 1 show it and index 2 hides it. Each child needs a MovePanel
    /// component.
    /// </summary>
    public void ToggleBorderLine()
    {
        int totalChildCount = panelContainer.childCount;
        for (int i = 0; i < totalChildCount; i++)
        {
            var child = panelContainer.GetChild(i);

            MovePanel mp = child.GetComponent<MovePanel>();
            mp.ToggleBorderLine(i < totalChildCount - 1);//if not the last child than show 
        }
    }


    /// <summary>
    /// Mirrors the subscriptions made in Awake.
    /// </summary>
    private void OnDestroy()
    {
        GameEvents.onGamePanelDestroyed -= RemoveEntryFromIdPanelMap;
        HomeScreen.OnListRepopulationComplete -= UpdateTimer;
    }
}
