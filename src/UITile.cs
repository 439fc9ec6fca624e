/*
 * Moves a letter tile between its home UISlot and the slots of the TileRack singleton, by dragging
 * or clicking. During a drag the tile sits under a drag parent and follows the pointer. Entering
 * the rack area opens one empty rack slot placed by the pointer's position, and passing over rack
 * tiles slides them into the slot this tile held. On release, the raycast tags under the pointer
 * decide whether the tile settles in its rack slot or returns to its UI slot. Each arrival
 * reparents the tile, resets its RectTransform, updates both slots and raises the GameboardScreen
 * and GameboardFTUEScreen placement events.
 */
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using WELREREN;
using TMPro;
using UnityEngine.EventSystems;
using UnityEngine.Events;

public partial class UITile : MonoBehaviour, IDragHandler, IEndDragHandler, IBeginDragHandler, IPointerClickHandler
{
    // Class to represent player tiles which in turn has board tile assigned

    private const string TAG_UI_TILE = "UITile";
    private const string TAG_TILE_RACK_AREA = "TileRackArea";
    private const string TAG_TILE_DRAG_AREA = "TileDragArea";

    private const string TAG_RACK_SLOT = "RackSlot";

    /// <summary>
    /// This is the scale the tile takes inside a UISlot; placing it on a rack slot tweens the scale
    /// back to one.
    /// </summary>
    private readonly Vector3 TILE_SIZE_SLOT = new Vector3(1.11f,1.11f,1f);

    private const float SLOT_TO_RACK_TIME = 0.3f;
    private const float RACK_TO_SLOT_TIME = 0.2f;
    /// <summary>
    /// Duration of every DOMove in this class, whether toward a rack slot or a UI slot.
    /// </summary>
    private const float RACK_TO_RACK_TIME = 0.2f;
    private const float RACK_TO_RACK_SCALE_TIME = 0.15f;
    private const float TILES_HIDE_WITH_FADE_TIME = 0.5f;
    private const float TILES_HIDE_WITH_FADE_DELAY = 0.3f;
    private const float SHINE_FADE_TIME = 0.5f;
    
    [SerializeField] private WELRERENText letter;
    [SerializeField] private WELRERENText score;
    [SerializeField] private GameObject shine;
    
    [SerializeField] private CanvasGroup _canvasGroup;

    [SerializeField] private WELRERENImage circularFocus;
    [SerializeField] private GameObject tileDragAreaParticle;
    [SerializeField] private GameObject tilePartile;
    

    [SerializeField] private bool startedFromTileRackArea = false;
    [SerializeField] private bool tileRackSlotEnabled = false;
    [SerializeField] private bool doShifting = false;
    [SerializeField] private bool oneTime = false;

    /// <summary>
    /// Home board slot. Init and SetUISlot keep the previous value when given null, and
    /// OnGoToRackSlotComplete marks this slot empty, so it must be set before the tile reaches the
    /// rack.
    /// </summary>
    [SerializeField] private UISlot _uiSlot;
    /// <summary>
    /// Rack slot this tile holds, or null while it sits in its UI slot. During a drag it is
    /// assigned before the tile is reparented into that slot.
    /// </summary>
    [SerializeField] private TileRackSlot _tileRackSlot;
    [SerializeField] private bool shiftingInProgress = false;
    [SerializeField] private string _ch;
    [SerializeField] private Transform parent;

    [SerializeField] private UITile comparer;
    [SerializeField] private TileRackSlot targeTileRackSlot;
    [SerializeField] private TileRackSlot enabledTileRackSlot;
    
    /// <summary>
    /// Static, so it is shared by every tile. It is true from the start of a shift until the
    /// shifted tile's move completes, and OnDrag starts no new shift while it is set.
    /// </summary>
    private static bool uiTileShifitingInProgress = false;
    private static bool uiTileSearhInProgress = false;
    private bool rackSlotFindInProgress = false;
    private static UITile overlappedUITile = null;
    

    public string Ch => _ch;
 
    /// <summary>
    /// Static cache of Camera.main, filled by the first Init of any tile. OnDrag uses it, so a tile
    /// must be initialized before it is dragged.
    /// </summary>
    private static Camera _camera;

    public TileRackSlot TileRackSlot => _tileRackSlot; 

    public UISlot UiSlot => _uiSlot;

    public WELRERENImage CircularFocus => circularFocus;
    public GameObject TilePartile => tilePartile;
    public GameObject TileDragAreaParticle => tileDragAreaParticle;

    public void Init(UISlot slot = null, string character = "", Transform parent = null, int letterScore = -1)
    {
	    if (string.IsNullOrEmpty(character))
	    {
            // An empty character picks a random letter by adding PSUtil.getRandomIntInRange(0, 26)
            // to char code 97, which is 'a'.
            _ch = ((char)(97 + PSUtil.getRandomIntInRange(0, 26))).ToString();
        }
        else
	    {
		    _ch = character;
	    }

	    if(parent != null) this.parent = parent;

	    letter.text = _ch;
	    score.text = letterScore.ToString();

	    GoToUISlot(slot);
        SetUISlot(slot);
        _tileRackSlot = null;
        gameObject.SetActive(true);
	    if (_camera == null) _camera = Camera.main;
    }

    public void ReInitTileChar(string character, int letterScore = -1)
    { 
        _ch = character;
        letter.text = _ch;
        if (letterScore >= 0) score.text = letterScore.ToString();
    }

    private TileRackSlot closestTileRackSlot;
    private TileRackSlot draggingTileTargetSlot;
    public void OnBeginDrag(PointerEventData eventData)
    {
        // drag started

        List<RaycastResult> raycastResults = new List<RaycastResult>();
        EventSystem.current.RaycastAll(eventData, raycastResults);

        startedFromTileRackArea = CheckIfPointerOverTileRackArea(raycastResults);

        // SetParent keeps the world position, but the local resets that follow snap the tile to
        // the drag parent's origin and stretch it over that parent until OnDrag moves it to the
        // pointer.
        transform.SetParent(parent);
        ResetPosition();
        ResetRectTransform();

    }

    public void OnDrag(PointerEventData eventData)
    {
        // The tile follows the pointer in world space and keeps its own depth.
        Vector3 curPos = _camera.ScreenToWorldPoint(eventData.position);
        curPos.z = transform.position.z;
        transform.position = curPos;

        List<RaycastResult> raycastResults = new List<RaycastResult>();
        EventSystem.current.RaycastAll(eventData, raycastResults);

        if (!CheckIfPointerOverTileRackArea(raycastResults)) return;

        // A tile that is not on the rack opens one empty slot where the pointer enters it, so
        // OnEndDrag has a rack slot to drop the tile into.
        if (!tileRackSlotEnabled && _tileRackSlot == null)
        {
            CheckAndEnableRackSlot(raycastResults, curPos);
            // Returning here leaves shifting to later OnDrag calls, which then find _tileRackSlot
            // set to the opened slot.
            tileRackSlotEnabled = true;
            return;
        }

        // Over another rack tile, that tile slides into the slot this tile holds and this tile
        // takes the tile's slot, so the gap follows the pointer along the rack.
        UITile overlappedTile = GetOverlappedUITile(raycastResults);
        // While the static flag is set, no tile starts a new shift, so the gap moves one tile at a
        // time.
        if (_tileRackSlot == null || overlappedTile == null || overlappedTile._tileRackSlot == null || uiTileShifitingInProgress) return;

        // The target is read from the overlapped tile first, because that tile's _tileRackSlot
        // only changes when its animation ends. Example: this tile holds slot A and is over the
        // tile in slot B. That tile slides to A, B is reset and becomes this tile's slot, and this
        // tile is parented into B only when released over the rack.
        draggingTileTargetSlot = overlappedTile._tileRackSlot;
        ShiftUITile(overlappedTile, _tileRackSlot);
        draggingTileTargetSlot.ResetTileRackSlot();
        SetCurrentTileRack(this, draggingTileTargetSlot);
    }

   

    /// <summary>
    /// Places the empty rack slot this tile will occupy by choosing its sibling index from the
    /// filled slots and the rack slot under the pointer, then hands that slot to this tile. Only x
    /// positions are compared.
    /// </summary>
    private void CheckAndEnableRackSlot(List<RaycastResult> raycastResults,Vector2 curPos)
    {
        List<TileRackSlot> filledSlots = new List<TileRackSlot>();

        int count = TileRack.instance.TileRackParent.childCount;
        for (int i = 0; i < count; i++)
        {
            TileRackSlot slot = TileRack.instance.TileRackParent.GetChild(i).GetComponent<TileRackSlot>();

            if (slot.UiTile != null && !slot.IsEmpty)
            {

                filledSlots.Add(slot);
            }
        }

        int siblingIndex = -1;

        int indexBefore = -1;
        int indexAfter = -1;
        int listCount = raycastResults.Count;


        if (filledSlots.Count == 0)
        {
            siblingIndex = 0;
        }
        else
        {
            for (int l = 0; l < listCount; l++)
            {
                GameObject g = raycastResults[l].gameObject;

                if (g == this.gameObject) continue;

                if (g.CompareTag(TAG_RACK_SLOT))
                {
                    TileRackSlot rackSlot = g.GetComponent<TileRackSlot>();

                    int currentSiblingIndex = rackSlot.transform.GetSiblingIndex();

                    // Over a slot at sibling 3, indexBefore is 2 and indexAfter is 4, so the new
                    // slot takes index 3.
                    indexBefore = currentSiblingIndex - 1;
                    indexAfter = currentSiblingIndex + 1;

                    if (indexBefore < 0)
                    {
                        indexBefore = 0;
                    }
                    if (indexAfter > filledSlots[filledSlots.Count - 1].transform.GetSiblingIndex())
                    {
                        indexAfter = filledSlots[filledSlots.Count - 1].transform.GetSiblingIndex();
                    }


                    // Equal indices occur at the end of the filled run. Example: over the slot at
                    // sibling 0 with one filled slot, also at sibling 0, indexBefore -1 becomes 0
                    // and indexAfter 1 is capped to 0. A pointer right of that filled slot then
                    // gives index 1, otherwise 0.
                    if (indexAfter == indexBefore)
                    {
                        if (filledSlots[filledSlots.Count - 1].transform.position.x < curPos.x)
                        {
                            siblingIndex = indexAfter + 1;
                        }
                        else
                        {
                            siblingIndex = indexBefore;
                        }
                    }
                    else
                    {
                        siblingIndex = indexBefore + 1;
                    }

                    break;
                }
            }

            // When no rack slot was hit, a pointer right of the last filled slot puts the new slot
            // just after it, and every other position, including between filled slots, gives index
            // 0.
            if (siblingIndex == -1)
            {
                if (filledSlots[filledSlots.Count - 1].transform.position.x < curPos.x)
                {
                    siblingIndex = filledSlots[filledSlots.Count - 1].transform.GetSiblingIndex() + 1;
                }
                else if (filledSlots[0].transform.position.x > curPos.x)
                {
                    siblingIndex = 0;
                }
                else
                {
                    siblingIndex = 0;
                }
            }
            
        }
        // The empty slot from TileRack is moved to the chosen index and assigned to this tile as a
        // reference only. The tile is reparented into it by GoToRackSlot on release.
        TileRack.instance.EnableOtherSlot();
        TileRackSlot emptySlot = TileRack.instance.GetEmptySlot();
        emptySlot.transform.SetSiblingIndex(siblingIndex);
        SetCurrentTileRack(this,emptySlot);

    }
    
    /// <summary>
    /// GoToRackSlot with default arguments uses _tileRackSlot and does nothing when that is null.
    /// If no tagged object is hit at all, the tile stays where it was dropped, under the drag
    /// parent.
    /// </summary>
    public void OnEndDrag(PointerEventData eventData)
    {
        List<RaycastResult> raycastResults = new List<RaycastResult>();
        EventSystem.current.RaycastAll(eventData, raycastResults);


        // Results are checked in raycast order. Another tile over the rack area sends the tile to
        // its rack slot; other tiles are skipped with continue, so a rack area or drag area found
        // further down still decides where the tile goes.
        foreach (var result in raycastResults)
        {
            if (result.gameObject == this.gameObject) continue;

            if (result.gameObject.CompareTag(TAG_UI_TILE))
            {
                bool overTileRackArea = CheckIfPointerOverTileRackArea(raycastResults);

                if (overTileRackArea == true)
                {
                    // going next to tile
                    GoToRackSlot();
                    break;
                }

               
                continue;
            }

            if (result.gameObject.CompareTag(TAG_TILE_RACK_AREA))
            {
                GoToRackSlot();
                break;
            }

            if (result.gameObject.CompareTag(TAG_TILE_DRAG_AREA))
            {
                GoToUISlot(_uiSlot);

                break;
            }
        }
        
        // These resets run whichever branch was taken, so the next drag can open a rack slot
        // again.
        tileRackSlotEnabled = false;
        startedFromTileRackArea = false;
        draggingTileTargetSlot = null;
    }

   
    /// <summary>
    /// A click that ends a drag is ignored. A rack tile that has a home slot tweens back to it; any
    /// other tile takes the rack's empty slot at once, since GoToRackSlot(true) does not animate.
    /// </summary>
    public void OnPointerClick(PointerEventData eventData)
    {
        if (eventData.dragging) return;
        if(_tileRackSlot != null && _uiSlot != null)
            GoToUISlot(_uiSlot, true);
        else
            GoToRackSlot(true);
    }

    private bool CheckIfPointerOnFirstOrLastRackSlot(List<RaycastResult> raycastResults)
    {
        int count = raycastResults.Count;

        for (int i = 0; i < count; i++)
        {
            GameObject g = raycastResults[i].gameObject;

            if (g == this.gameObject) continue;

            if (g.CompareTag(TAG_UI_TILE))
            {
                int tileRackSlotCount = TileRack.instance.TileRackParent.childCount;
                for (int j = 0; j < tileRackSlotCount; j++)
                {
                    TileRackSlot tr = TileRack.instance.TileRackParent.GetChild(i).GetComponent<TileRackSlot>();

                    if (i == 0 || i == (tileRackSlotCount - 1))
                    {
                        return true;
                    }
                }
            }
        }

        return false;
    }

    private bool CheckIfPointerOverUITile(List<RaycastResult> raycastResults)
    {
        int count = raycastResults.Count;

        for (int i = 0; i < count; i++)
        {
            GameObject g = raycastResults[i].gameObject;

            if (g == this.gameObject) continue;

            if (g.CompareTag(TAG_UI_TILE))
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// The loop does not stop at the first match, so it returns the last other tile in raycast
    /// order, or null. It also sets doShifting whenever a tile is found.
    /// </summary>
    private UITile GetOverlappedUITile(List<RaycastResult> raycastResults)
    {
        UITile overlappedTile = null;
        int count = raycastResults.Count;

        for (int i = 0; i < count; i++)
        {
            GameObject g = raycastResults[i].gameObject;

            if (g == this.gameObject) continue;

            if (g.CompareTag(TAG_UI_TILE))
            {
                doShifting = true;
                overlappedTile = g.GetComponent<UITile>();
            }
        }

        return overlappedTile;
    }


    /// <summary>
    /// Hides the rack's empty slot, if GetEmptySlot returns one, after a tile has left the rack.
    /// </summary>
    private void DisableEmptyRackSlot()
    {
        TileRackSlot tileRackSlot = TileRack.instance.GetEmptySlot();
        if (tileRackSlot != null)
        {
            tileRackSlot.ShowSlot(false);
        }
    }
    
    /// <summary>
    /// Chooses the slot in priority order: with enableOtherSlot, a newly opened empty slot,
    /// ignoring targetRackSlot; otherwise targetRackSlot; otherwise the current _tileRackSlot. With
    /// none of these the tile does not move.
    /// </summary>
    private void GoToRackSlot(bool enableOtherSlot = false,TileRackSlot targetRackSlot = null,bool withAnimation = false,UnityAction onAnimationComplete = null )
    {
        Debug.LogError("GOing to rack slot called for : "+ name + " : " + enableOtherSlot + ": "+targetRackSlot + ": "+ withAnimation);
        
        
        TileRackSlot rackSlot = null;
        
        if (enableOtherSlot)
        {
            TileRack.instance.EnableOtherSlot();
            rackSlot = TileRack.instance.GetEmptySlot();
        }
        else
        {
            if (targetRackSlot != null)
            {
                rackSlot = targetRackSlot;

            }else if (_tileRackSlot != null)
            {
                rackSlot = _tileRackSlot;
            }
        }
        
        
        if (rackSlot != null)
        {
            // onAnimationComplete is invoked only on this animated path, after the move and before
            // the scale tween in OnGoToRackSlotComplete ends. ShiftUITile relies on it to clear
            // the shift flag.
            if (withAnimation)
            {
               
                Debug.LogError("Setting moving tile rack with animation");
                transform.DOMove(rackSlot.transform.position, RACK_TO_RACK_TIME)
                    .OnComplete(() =>
                    {
                        OnGoToRackSlotComplete(rackSlot);
                        onAnimationComplete?.Invoke();
                    });
            }
            else
            {
                
                
                transform.position = rackSlot.transform.position;
                OnGoToRackSlotComplete(rackSlot);

            }
        }
    }

    /// <summary>
    /// Changes only the given tile's slot reference. The tile is neither moved nor reparented, and
    /// the slot's own record of its tile is left untouched.
    /// </summary>
    private void SetCurrentTileRack(UITile uitile , TileRackSlot rackSlot)
    {
        Debug.Log("Insied Setting current  tile rack for :" + uitile.name);
        uitile._tileRackSlot = rackSlot;
    }
    
    /// <summary>
    /// The tile is parented with worldPositionStays false, so the local reset below snaps it to the
    /// slot. The same state updates are applied if the scale tween is killed before it finishes;
    /// the kill that follows a completed tween applies nothing more.
    /// </summary>
    private void OnGoToRackSlotComplete(TileRackSlot tileRackSlot)
    {
        transform.SetParent(tileRackSlot.gameObject.transform, false);

        ResetPosition();
        ResetRectTransform();

        bool placed = false;
        transform.DOScale(Constants.VECTOR3_ONE,RACK_TO_RACK_SCALE_TIME)
			.SetEase(Ease.Linear)
			.OnComplete(()=>
			{
                placed = true;
                tileRackSlot.SetUITile(this);
				_tileRackSlot = tileRackSlot;
				// _uiSlot must be set here, because the home slot is marked empty while the tile
				// sits on the rack.
				_uiSlot.SetTileEmptyState(true);
				GameboardScreen.RaiseOnSuccessfullyTilePlacement();
                GameboardFTUEScreen.RaiseOnTilePlaced();
			}).OnKill(()=>
			{
				if (placed) return;
				transform.localScale = Constants.VECTOR3_ONE;
                tileRackSlot.SetUITile(this);
				_tileRackSlot = tileRackSlot;
				_uiSlot.SetTileEmptyState(true);
				GameboardScreen.RaiseOnSuccessfullyTilePlacement();
                GameboardFTUEScreen.RaiseOnTilePlaced();
            });
    }

    /// <summary>
    /// A null slot is ignored. The animated path tweens to the slot's world position over
    /// RACK_TO_RACK_TIME and then settles in it; otherwise the tile settles at once.
    /// </summary>
    public void GoToUISlot(UISlot slot, bool withAnimation = false)
    {
        if (slot != null)
        {
            if (withAnimation)
            {
                transform.DOMove(slot.transform.position, RACK_TO_RACK_TIME)
                    .OnComplete(() =>
                    {
                        OnGoToUISlotComplete(slot);
                    }); 
            }
            else
            {
                transform.position = slot.transform.position;
                OnGoToUISlotComplete(slot);
            }
        }
    }

    /// <summary>
    /// Makes the tile a child of the slot at zero local position and slot scale, and records the
    /// slot as holding a tile. It then releases any rack slot the tile held and raises the
    /// placement events.
    /// </summary>
    private void OnGoToUISlotComplete(UISlot slot)
    {
        transform.SetParent(slot.transform, false);

        ResetPosition();
        ResetRectTransform();
        
        
        transform.localScale = TILE_SIZE_SLOT;
        SetUISlot(slot);

        // The rack slot is reset and hidden before the reference is dropped, since after that this
        // tile no longer knows which slot to clear.
        if (_tileRackSlot != null)
        {
            _tileRackSlot.ResetTileRackSlot();
            _tileRackSlot.ShowSlot(false);
        }
        _tileRackSlot = null;

        DisableEmptyRackSlot();

        GameboardScreen.RaiseOnSuccessfullyTilePlacement();
        GameboardFTUEScreen.RaiseOnTilePlaced();
    }

    /// <summary>
    /// Anchors from 0 to 1 with zero offsets make the tile fill its parent's rect; the Vector3
    /// constants convert to Vector2 for these properties.
    /// </summary>
    private void ResetRectTransform()
    {
        GetComponent<RectTransform>().offsetMax = Constants.VECTOR3_ZERO;
        GetComponent<RectTransform>().offsetMin = Constants.VECTOR3_ZERO;
        GetComponent<RectTransform>().anchorMin = Constants.VECTOR3_ZERO;
        GetComponent<RectTransform>().anchorMax = Constants.VECTOR3_ONE;
    }

    private void SetUISlot(UISlot uiSlot)
    {
        if (uiSlot != null)
        {
            _uiSlot = uiSlot;
            _uiSlot.SetTileEmptyState(false);
        }
    }

    private void ResetPosition(bool withAnimation = false)
    {
        transform.localRotation = Quaternion.identity;
        
        if (withAnimation)
        {
            AnimationManager.instance.AnimateLocalPosition(gameObject, Vector3.zero , 0.1f,null);
        }
        else
        {
            transform.localPosition = Vector3.zero;
        }

    }
    
    /// <summary>
    /// Tweens the tile back to its home slot, and does nothing if no home slot was ever set.
    /// </summary>
    public void Recall()
    {
        GoToUISlot(_uiSlot,true);
    }

    private bool CheckIfPointerOverTileRackArea(List<RaycastResult> raycastResults)
    {
        int count = raycastResults.Count;

        for (int i = 0; i < count; i++)
        {
            GameObject g = raycastResults[i].gameObject;

            if (g == this.gameObject) continue;

            if (g.CompareTag(TAG_TILE_RACK_AREA))
            {
                return true;
            }
        }

        return false;
    }

    public void Hide()
    {
        gameObject.SetActive(false);
    }
    
    /// <summary>
    /// After TILES_HIDE_WITH_FADE_DELAY the shine scales to 0.6 over 0.2 s, and only then does the
    /// tile fade out over TILES_HIDE_WITH_FADE_TIME.
    /// </summary>
    public void HideWithFade()
    {
        shine.SetActive(true);
        tileDragAreaParticle.gameObject.SetActive(true);

        shine.transform.DOScale(new Vector3(0.6f, 0.6f, 1f), 0.2f).SetDelay(TILES_HIDE_WITH_FADE_DELAY).OnComplete(()=>
        {
            // Completion and kill run the same steps: they restore alpha to 1 and hide the shine
            // before deactivating. A reused tile therefore shows at full opacity whether or not
            // the fade finished.
            _canvasGroup.DOFade(0, TILES_HIDE_WITH_FADE_TIME).OnComplete(()=>
		    {
                shine.SetActive(false);
                _canvasGroup.alpha = 1f;
                gameObject.SetActive(false);
		    }).OnKill(()=> 
		    {
                shine.SetActive(false);
                _canvasGroup.alpha = 1f;
                gameObject.SetActive(false);
            });
        });
    }

    /// <summary>
    /// Adds a shine fade to the caller's sequence at the given delay, and the caller owns and plays
    /// that sequence. The shine turns on when the tween starts and fades to 0 over SHINE_FADE_TIME.
    /// On completion or kill, its alpha is reset to 1 at once and it is hidden.
    /// </summary>
    public void ShowAndFadeShine(Sequence sequence, float delay)
    {
        WELRERENImage shineImage = shine.GetComponent<WELRERENImage>();

        sequence.Insert(delay,shineImage.DOFade(0f,SHINE_FADE_TIME).OnStart(()=>  { shine.SetActive(true); }).OnComplete(()=> 
        { 
           shineImage.DOFade(1,0);
           shine.SetActive(false);
            
        }).OnKill(()=>
        {
            shineImage.DOFade(1, 0);
            shine.SetActive(false);
        }));
    }

    
    /// <summary>
    /// Sets the shared flag and sends uiTile, animated, to targetRackSlot. The flag clears in the
    /// move's callback 0.2 s later, while the 0.15 s scale tween may still be running.
    /// </summary>
    private void ShiftUITile(UITile uiTile,TileRackSlot targetRackSlot)
    {

        Debug.LogError("Insied shift ui tile method");
        uiTileShifitingInProgress = true;

        uiTile.GoToRackSlot(false,targetRackSlot,true,()=>
        {
            uiTileShifitingInProgress = false;

        });
    }

    /// <summary>
    /// Returns the sibling index beside closestTileRackSlot on the pointer's side, or 0 for null.
    /// Example: a slot at sibling 2 with the pointer to its right gives 3, and the slot at sibling
    /// 0 with the pointer to its left gives 0.
    /// </summary>
    private int GetNewRackSlotSiblingIndex(TileRackSlot closestTileRackSlot,Vector2 curPos)
    {
        if (closestTileRackSlot == null)
        {
            return 0;
        }
        
        int tileRackSlotSiblingIndex = closestTileRackSlot.transform.GetSiblingIndex();
        int tileRackSlotCount = TileRack.instance.GetActiveTileRackSlots().Count;
        
        int indexBefore = tileRackSlotSiblingIndex - 1;
        int indexAfter = tileRackSlotSiblingIndex + 1;
        
        int siblingIndex = -1;
        
        // Only one bound is adjusted: a negative indexBefore becomes the slot's own index;
        // otherwise an indexAfter above the active slot count becomes count - 1.
        if (indexBefore < 0)
        {
            indexBefore = tileRackSlotSiblingIndex;
        }
        else if(indexAfter > tileRackSlotCount)
        {
            indexAfter = tileRackSlotCount - 1;
        }
        
        if (closestTileRackSlot.transform.position.x > curPos.x)
        {
            siblingIndex = indexBefore;
        }
        else
        {
            siblingIndex = indexAfter;
        }

        return siblingIndex;
    }

    /// <summary>
    /// Scans the active rack slots for the one nearest the pointer by squared distance, which
    /// orders slots the same as distance without a square root. Ties keep the earlier slot, and an
    /// empty list gives null.
    /// </summary>
    private TileRackSlot GetClosestRackSlot(Vector2 curPos)
    {
        TileRackSlot closestTileRackSlot = null;
        float closestTileRackDistance = Mathf.Infinity;

        // The Vector2 converts to a Vector3 with z 0, so a slot's z also adds to the distance.
        Vector3 currentPosition = curPos;

        List<TileRackSlot> tileRackSlots = TileRack.instance.GetActiveTileRackSlots();
        
        
        foreach (TileRackSlot potential in tileRackSlots)
        {
            Vector3 directionToTarget = potential.transform.position - currentPosition;

            float sqrDistance = directionToTarget.sqrMagnitude;

            if (sqrDistance < closestTileRackDistance)
            {
                closestTileRackDistance = sqrDistance;
                closestTileRackSlot = potential;
            }
        }

        return closestTileRackSlot;
    }
}
