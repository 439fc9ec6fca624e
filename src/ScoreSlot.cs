/*
 * Drives one score cell through its visual states: an opponent's read-only score, an enabled
 * tappable score that pops in, a locked score, and a cleared cell. Each state swaps the background
 * gradient's palette colours and calls OnThemedSetup on it. EnableScoreSlot stores the row index
 * that PlayWord later passes to the gameboard event, so PlayWord should follow EnableScoreSlot.
 * RotateScoreButtonAnimation adds a flip-and-lock animation to a caller's sequence and calls
 * DisableScoreSlot when that animation starts.
 */
using DG.Tweening;
using WELREREN;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ScoreSlot : MonoBehaviour
{
	private bool isOpponentScoreSlot = false;


	/// <summary>
	/// Per-row stagger for the pop-in: row 3 waits 0.05 × 3 = 0.15 s before its 0.2 s scale tween.
	/// </summary>
	private float ENABLED_BUTTON_SCALE_DURATION = 0.2f;

	private float ENABLED_BUTTON_SCALE_DELAY = 0.05f;

	[SerializeField] private WELRERENText enableScoreText;

	[SerializeField] private WELRERENText disableScoreText;

	[SerializeField] private Button scoreButton;

	[SerializeField] private WELRERENGradient backgroundWELRERENGradient;

	[SerializeField] private Outline _outline;

	[SerializeField] private CanvasGroup _canvasGroup;

	[SerializeField] private WELRERENImage circularFocus;

	private int _rowIndex;

	/// <summary>
	/// An empty score leaves a blank outlined cell with the button hidden; a non-empty score shows
	/// in the disabled text on the _7/_8 gradient. The button is never interactable here.
	/// </summary>
	public void InitOpponent(string score)
	{
		bool isEmpty = string.IsNullOrEmpty(score);

		enableScoreText.gameObject.SetActive(false);
		disableScoreText.gameObject.SetActive(true);

		disableScoreText.text = isEmpty ? string.Empty : score;
		scoreButton.gameObject.SetActive(!isEmpty);
		_outline.enabled = isEmpty;

		if (!isEmpty)
		{
			backgroundWELRERENGradient.m_Color1_In_Palette =
				new WELRERENColorInPalette(WELRERENColorType.Gradients1, WELRERENIndexInPalette._7);
			backgroundWELRERENGradient.m_Color2_In_Palette =
				new WELRERENColorInPalette(WELRERENColorType.Gradients1, WELRERENIndexInPalette._8);
			backgroundWELRERENGradient.OnThemedSetup();
		}

		scoreButton.interactable = false;
	}

	public void EnableScoreSlot(int score, int rowIndex)
	{
		_rowIndex = rowIndex;

		enableScoreText.gameObject.SetActive(true);
		enableScoreText.text = score.ToString();
		disableScoreText.gameObject.SetActive(false);
		scoreButton.gameObject.SetActive(true);
		scoreButton.interactable = true;
		// The button starts at zero scale so the elastic tween grows it from nothing; OnKill snaps
		// it to full scale so a killed tween cannot leave it shrunk.
		scoreButton.transform.localScale = Vector3.zero;

		backgroundWELRERENGradient.m_Color1_In_Palette =
			new WELRERENColorInPalette(WELRERENColorType.Gradients1, WELRERENIndexInPalette._5);
		backgroundWELRERENGradient.m_Color2_In_Palette =
			new WELRERENColorInPalette(WELRERENColorType.Gradients1, WELRERENIndexInPalette._6);
		backgroundWELRERENGradient.OnThemedSetup();

		scoreButton.transform.DOScale(Vector3.one, ENABLED_BUTTON_SCALE_DURATION)
			.OnKill(() => { scoreButton.transform.localScale = Vector3.one; })
			.SetDelay(ENABLED_BUTTON_SCALE_DELAY * rowIndex)
			.SetEase(Ease.OutElastic)
			.WaitForCompletion();

		_outline.enabled = false;
	}

	/// <summary>
	/// Locked state: the button stays visible but not interactable, and the score moves to the
	/// disabled text on the _9/_10 gradient.
	/// </summary>
	public void DisableScoreSlot(string score)
	{
		scoreButton.gameObject.SetActive(true);

		backgroundWELRERENGradient.m_Color1_In_Palette =
			new WELRERENColorInPalette(WELRERENColorType.Gradients1, WELRERENIndexInPalette._9);
		backgroundWELRERENGradient.m_Color2_In_Palette =
			new WELRERENColorInPalette(WELRERENColorType.Gradients1, WELRERENIndexInPalette._10);
		backgroundWELRERENGradient.OnThemedSetup();

		enableScoreText.gameObject.SetActive(false);
		disableScoreText.text = score;
		disableScoreText.gameObject.SetActive(true);
		scoreButton.interactable = false;
		_outline.enabled = false;
	}

	public void Reset(bool withAnimation = false)
	{
		if (withAnimation)
		{
			// After the 0.3 s fade, the content is hidden and alpha goes back to 1 so the next
			// state shown is visible. OnKill runs the same cleanup, so a fade killed midway leaves
			// the same result. Only the instant path turns the outline back on.
			_canvasGroup.DOFade(0, 0.3f).OnKill(() =>
			{
				enableScoreText.text = string.Empty;
				enableScoreText.gameObject.SetActive(false);
				disableScoreText.gameObject.SetActive(false);
				_canvasGroup.alpha = 1;
				scoreButton.gameObject.SetActive(false);
			}).OnComplete(() =>
			{
				enableScoreText.text = string.Empty;
				enableScoreText.gameObject.SetActive(false);
				disableScoreText.gameObject.SetActive(false);
				_canvasGroup.alpha = 1;
				scoreButton.gameObject.SetActive(false);
			});
		}
		else
		{
			enableScoreText.text = string.Empty;
			enableScoreText.gameObject.SetActive(false);
			disableScoreText.gameObject.SetActive(false);
			scoreButton.gameObject.SetActive(false);
			_outline.enabled = true;
		}
	}

	/// <summary>
	/// Uses Gradients2 instead of Gradients1. It raises the event with the row stored by the last
	/// EnableScoreSlot, which is 0 if that was never called.
	/// </summary>
	public void PlayWord()
	{
		backgroundWELRERENGradient.m_Color1_In_Palette =
			new WELRERENColorInPalette(WELRERENColorType.Gradients2, WELRERENIndexInPalette._9);
		backgroundWELRERENGradient.m_Color2_In_Palette =
			new WELRERENColorInPalette(WELRERENColorType.Gradients2, WELRERENIndexInPalette._10);
		backgroundWELRERENGradient.OnThemedSetup();

		GameboardScreen.RaiseOnPlayWordWithAnimation(_rowIndex);
	}

	/// <summary>
	/// Adds steps to the caller's sequence, which owns playing it. A temporary Canvas with sorting
	/// order 1 draws the slot above its neighbours while it flips; it is destroyed when the focus
	/// fade completes, or when the sequence is killed before that.
	/// </summary>
	public void RotateScoreButtonAnimation(Sequence sequence, string score = "")
	{
		sequence.Append(gameObject.transform
			.DOScale(new Vector3(1f, 1f, 1.0f), 0.3f)
			.OnStart(() =>
			{
				Canvas canvas = gameObject.AddComponent<Canvas>();
				canvas.overrideSorting = true;
				canvas.sortingOrder = 1;
				// With no score passed in, the locked face keeps the number the enabled text was
				// showing.
				if (string.IsNullOrEmpty(score)) score = enableScoreText.text;
				DisableScoreSlot(score);
			}));
		// Turning to -90° on X puts the slot edge-on, so the change to the locked look is hidden
		// between the two 0.2 s turns.
		sequence.Append(gameObject.transform.DORotate(new Vector3(-90f, 0.0f, 0.0f), 0.2f));
		sequence.Append(gameObject.transform.DORotate(new Vector3(0f, 0.0f, 0.0f), 0.2f));
		sequence.Append(gameObject.transform.DOScale(new Vector3(0.6640625f, 0.6640625f, 1f), 0.3f));

		// Join runs alongside the last appended tween, so the ring grows from 0 to 2 while the
		// slot shrinks. The whole run takes 0.3 + 0.2 + 0.2 + 0.3 + 0.25 = 1.25 s.
		sequence.Join(circularFocus.transform.DOScale(new Vector3(2, 2, 2), 0.3f)
			.OnStart(() =>
			{
				// Resets to zero at the start, so the ring grows from nothing even if an earlier
				// run left it at scale 2.
				circularFocus.transform.localScale = Vector3.zero;
				circularFocus.gameObject.SetActive(true);
			}));

		sequence.Append(circularFocus.DOFade(0, 0.25f).OnComplete(() =>
		{
			circularFocus.gameObject.SetActive(false);
			Destroy(gameObject.GetComponent<Canvas>());
		}));
		// If the sequence is killed early the slot is forced to its final locked scale and
		// rotation, the focus ring is hidden and the temporary Canvas is removed.
		sequence.OnKill(() =>
		{
			gameObject.transform.localScale = new Vector3(0.6640625f, 0.6640625f, 1f);
			gameObject.transform.rotation = Quaternion.identity;
			circularFocus.gameObject.SetActive(false);
			Destroy(gameObject.GetComponent<Canvas>());
		});
	}
}
