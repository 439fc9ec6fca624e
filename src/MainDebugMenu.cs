/*
 * Root debug menu drawn with Unity's immediate-mode GUI. A corner tap toggles it, and each of its
 * buttons can attach a debug panel component to the same GameObject. Static flags hold the visible
 * state so other code can read or change it. OnGUI draws only when DisableAllDebug is false and
 * RenderMain is true.
 */
using UnityEngine;

public class MainDebugMenu:MonoBehaviour {
    
    private Vector2 _scrollPosition;
    private int _menuWidth;
    private int _screenHeight;
    private Vector2 _startPos;
    private Rect _screenSpace;
    private const int UI_ELEMENT_SPACE = 10;
    private static bool _renderMain;
    private static bool _disableAllDebug;
    public static bool DisableAllDebug
    {
        get { return _disableAllDebug; }
        set { _disableAllDebug = value; }
    }
    public static bool RenderMain
    {
        get { return _renderMain; }
        set { _renderMain = value; }
    }
    public void Awake() {
        _mainDebug = this;
        // The menu width is two thirds of the screen, and it also marks where the toggle hot zone
        // begins; on a 1080-pixel-wide screen it is 1080 - 360 = 720.
        _menuWidth= Screen.width- Screen.width/3;
        inputPos = Vector2.zero;
        _screenHeight= Screen.height;
        _scrollPosition = Vector2.zero;
        _startPos = Vector2.zero; 
        
        _screenSpace= new Rect(_startPos.x,_startPos.y,_menuWidth,_screenHeight);
        // From these starting values, the first corner tap sets RenderMain false and
        // DisableAllDebug true, so the menu stays hidden. The second tap sets them true and false,
        // and the menu draws.
        DisableAllDebug = true;
        RenderMain = true;
    }

    private Vector2 inputPos = Vector2.zero;
    private void Update()
    {
        //if on screen touch position is on the corner of the screen , toggle the screen
        if(Input.touchCount < 1)
        {
            return;
        }
        {
            // Only the first touch is checked. Its x must fall in the 200 pixels to the right of
            // the menu width, for example 720 to 920 on a 1080-wide screen.
            Touch touch = Input.GetTouch(0);
            inputPos = touch.position;
            // Touch y counts up from the bottom, so y above height - 200 is the top edge. Only the
            // frame a touch begins toggles, so a touch held over several frames toggles once.
            if (touch.phase == TouchPhase.Began && inputPos.x > _screenSpace.width && inputPos.x <_screenSpace.width + 200 && inputPos.y < (_screenHeight) && inputPos.y>(_screenHeight - 200))
            {
            inputPos = Vector2.zero;
            // DisableAllDebug is always set to the opposite of RenderMain, so after a toggle
            // exactly one of them is true.
            RenderMain = !RenderMain;
            DisableAllDebug = !RenderMain;
            }
        }
    }

    private void OnGUI() {
        if (DisableAllDebug)
        {
            return;
        }
        if (!RenderMain)
        {
            return;
        }
        _scrollPosition = GUILayout.BeginScrollView(_scrollPosition,GUILayout.Width(_screenSpace.width),GUILayout.Height(_screenSpace.height));
        AddItem("MultiPlayerGame");
        AddItem("Best Matches");
        AddItem("Login");
        AddItem("Game");
        GUILayout.EndScrollView();
    }

    private void AddItem(string itemName)
    {
        if (GUILayout.Button(itemName,GUILayout.Width(400),GUILayout.Height(100)))
        {
            switch (itemName)
            {
                case "MultiPlayerGame":
                    // Each press adds another instance of the component, and the new panel draws
                    // through its own OnGUI.
                    gameObject.AddComponent<DebugMultiPlayerGame>();
                    break;
                case "Best Matches":
                    gameObject.AddComponent<DebugRandomPlayerManager>();
                    break;
                case "Login":
                    break;
                case "Game":
                    break;
            }
            // Every button hides the menu list, including the ones that add no component.
            RenderMain = false;
        }
        GUILayout.Space(UI_ELEMENT_SPACE);
    }

    private static MainDebugMenu _mainDebug;

    public static void DestroyDebugMenu()
    {
    }
}
