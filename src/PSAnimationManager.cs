/*
 * Animates UI feedback: bursts of prefab copies flying between two points, one-off animation
 * clips, and slide-up popup tweens built with DOTween. PlayBurstAnimationEnumerator hands off to
 * BurstAnimation. BurstAnimation builds one shared three-point path and then starts a
 * DoBurstAnimationEnumerator coroutine per copy, each with its own jittered midpoint and flight
 * time. Each coroutine moves its object every frame and destroys it on arrival. The slide-up
 * helpers return Sequences that callers can chain or wait on, and both directions move the panel
 * through AnimateAnchoredMove.
 */
using System;
using System.Collections;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class PSAnimationManager : MonoBehaviour
{
    /// <summary>
    /// Falls back to UIController's toaster canvas when no root is given. The callback waits
    /// durationForAnim + 0.25 s, but BurstAnimation gets a 0.4 s time variation. For 0.5 s, the
    /// callback fires at 0.75 s while the slowest flight can last 0.9 s.
    /// </summary>
    public IEnumerator PlayBurstAnimationEnumerator(GameObject prefabToSpawn, Vector2 startPos, Vector2 endPos, Action callBack, Transform root = null, int count = 10, float durationForAnim = 0.5f, bool spawnPrefab = true)
    {
        if (root == null)
        {
            root = UIController.instance.ToasterCanvas;
        }

        BurstAnimation(prefabToSpawn, root, startPos, endPos, count, durationForAnim, 150, 0.4f, 0.5f, 0.25f, 1, spawnPrefab);

        yield return new WaitForSeconds(durationForAnim + 0.25f);
        callBack?.Invoke();
    }

    /// <summary>
    /// Nothing is animated when prefabsToSpawn is null. With spawnPrefab false, the passed object
    /// itself flies only when count is 1, and it is destroyed on arrival like a spawned copy. For
    /// larger counts each coroutine gets a null object and only waits out its time.
    /// </summary>
    public void BurstAnimation(GameObject prefabsToSpawn, Transform root, Vector2 startPosition, Vector2 endPosition, int count = 10, float durationOfFly = 1f, float variationXY = 150, float timeVariation = 0.4f, float curvePoint = 0.5f, float curveVariation = 0.25f, float scalingFactor = 1, bool spawnPrefab = true)
    {
        if (prefabsToSpawn == null)
        {
            Debug.LogError("GameObject Argument passed to Burst Animation is null, Aborting animation");
            return;
        }

        // The control point sits curvePoint ± curveVariation of the way from start to end, so with
        // the defaults between a quarter and three quarters of the way.
        float curvePointVariation = curvePoint + 
                                    UnityEngine.Random.Range(-curveVariation, curveVariation);

        Vector2[] path =
        {
        startPosition,
        Vector2.LerpUnclamped(startPosition, endPosition, curvePointVariation),
        endPosition
        };

        // Only the axis sizes of travel matter: a mostly vertical flight jitters its midpoint
        // sideways on x, any other flight jitters it on y. Example: start (0,0) and end (0,400)
        // give travel (0,-400), which is vertical, so each midpoint's x shifts by up to ±150 with
        // the defaults.
        Vector2 travel = startPosition - endPosition;

        bool isFlyingVertically = Mathf.Abs(travel.y) > Mathf.Abs(travel.x);

        for (int j = 0; j < count; j++)
        {
            GameObject go = null;

            if (spawnPrefab)
            {
                go = Instantiate(prefabsToSpawn, startPosition, Quaternion.identity, root);
                go.transform.localScale = new Vector3(1, 1, 1);
                go.SetActive(true);
                go.transform.DOScale(new Vector3(0.528f, 0.528f, 0.528f), 0.25f);
            }
            else if (count == 1)
            {
                go = prefabsToSpawn;
            }

            Vector2 variedMidPoint = path[1];

            if (isFlyingVertically)
            {
                variedMidPoint.x += UnityEngine.Random.Range(-variationXY, variationXY);
            }
            else
            {
                variedMidPoint.y += UnityEngine.Random.Range(-variationXY, variationXY);
            }
            float variedFlyTime = durationOfFly + UnityEngine.Random.Range(-timeVariation, timeVariation);

            var variedPath = new Vector2[] { path[0], variedMidPoint, path[2] };
            StartCoroutine(DoBurstAnimationEnumerator(go, variedPath, variedFlyTime));
        }
    }

    /// <summary>
    /// t = elapsedTime / flyTime grows by each frame's deltaTime, so the last frame can pass a t
    /// above 1 to PSUtil.Bezier. A flyTime of zero or less skips the loop and destroys the object
    /// at once.
    /// </summary>
    public IEnumerator DoBurstAnimationEnumerator(GameObject go, Vector2[] path, float flyTime)
    {
        float elapsedTime = 0;

        while (elapsedTime < flyTime)
        {
            elapsedTime += Time.deltaTime; // increase the timer by the time passed from the last frame

            var position = PSUtil.Bezier(elapsedTime / flyTime, path[0], path[1], path[2]);

            if(go != null) go.GetComponent<RectTransform>().position = position;

            yield return new WaitForEndOfFrame();
        }

        if(go != null) Destroy(go);
    }

    public Animation PlayAnimationClipOnAnimationComp(Animation aComp, AnimationClip clip)
    {
        if(aComp != null)
        {
            aComp.AddClip(clip, clip.name);
            aComp.Play(clip.name);

            return aComp;
        }
        return null;
    }

    /// <summary>
    /// Adds a new Animation component to go. After clip.length seconds it removes that component
    /// and runs the callback, but only if lifeValidityCheck still passes Unity's null check, so a
    /// destroyed owner cancels both. The GameObject itself is kept.
    /// </summary>
    public void PlayAnimationClipOnGoAndDestroy(AnimationClip clip, GameObject go, UnityEngine.Object lifeValidityCheck, Action callBack = null)
    {
        if(go != null && clip != null)
        {
            Animation animComp = go.AddComponent<Animation>();
            animComp = PlayAnimationClipOnAnimationComp(animComp, clip);

            if (animComp != null)
            {
                StartCoroutine(DoAfterDelay(() => { 
                    if(lifeValidityCheck != null) {
                        Destroy(animComp);
                        callBack?.Invoke();
                    } 
                }, clip.length));
            }
        }
    }

    IEnumerator DoAfterDelay(Action doAction, float duration = 0)
    {
        yield return new WaitForSeconds(duration);
        doAction?.Invoke();
    }

    public Sequence CloseSlideupPopupNew(RectTransform panelTransform, Image popupBackground = null)
    {
        Sequence seq = DOTween.Sequence();

        seq.Join
        (
          AnimateAnchoredMove(panelTransform, new Vector3(0, panelTransform.sizeDelta.y * (-1), 0), 0.25f)
        );

        if (popupBackground != null)
        {
            seq.Join(popupBackground.DOFade(0, 0.25f));
        }
        return seq;
    }

    public Sequence CloseSlideupPopupNew(GameObject panel, Image popupBackground = null)
    {

        RectTransform panelTransform = panel.GetComponent<RectTransform>();
        return CloseSlideupPopupNew(panelTransform, popupBackground);
    }

    public Tween AnimateAnchoredMove(RectTransform rt, Vector3 targetPos, float tweenTime = 0.5f)
    {
        return rt.DOAnchorPos(targetPos, tweenTime);
    }
    public Sequence AnimateSlideupPopupNew(GameObject panel, Image backgroundOverlay = null)
    {
        RectTransform panelRT = panel.GetComponent<RectTransform>();
        return AnimateSlideupPopupNew(panelRT, backgroundOverlay);
    }

    public Sequence AnimateSlideupPopupNew(RectTransform panelRT, Image backgroundOverlay = null)
    {
        Sequence seq = DOTween.Sequence();
        // Snapping one panel-height below rest before tweening to (0,0) makes the panel always
        // enter from the same place; the overlay ends at 0.75 alpha.
        panelRT.anchoredPosition = new Vector2(0, (-1) * panelRT.sizeDelta.y);

        seq.Join
        (
            AnimateAnchoredMove(panelRT, Constants.VECTOR3_ZERO, 0.25f)
        );

        if (backgroundOverlay != null)
        {
            seq.Join(backgroundOverlay.DOFade(0.75f, 0.25f));
        }

        return seq;
    }
}
