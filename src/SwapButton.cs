/*
 * Shows how many free swaps the current player has left, or a coin price once none remain. Updates
 * go through one static delegate: each instance subscribes in Awake and unsubscribes in OnDestroy.
 * RaiseOnSwapButtonShown, called with a MultiPlayerGame as its first argument, makes every live
 * instance rebuild its badges and label.
 */
using DG.Tweening;
using WELREREN;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class SwapButton : MonoBehaviour
{
	private const string DISBALED_SPRITE = "OvalButtonWithShadow";

	private delegate void OnSwapButtonShown(params object[] args);

	[Space]
	[Header("GAMEOBJECT REFERNECES")]
	[SerializeField]
	private WELRERENText infoText;

	[SerializeField] private WELRERENImage[] freeSwapImages;

	[SerializeField] private WELRERENText[] freeSwapTexts;

	[SerializeField] private WELRERENGradient[] freeSwapUIGradients;

	[SerializeField] private GameObject coinImage;

	[SerializeField] private UIGradientColor enabledColor;

	[SerializeField] private UIGradientColor disabledColor;

	[SerializeField] private Shadow[] freeSwapShadows;

	[SerializeField] private HorizontalLayoutGroup infoLayout;

	private MultiPlayerGame mpGame;

	private static OnSwapButtonShown onSwapButtonShown;

	public static void RaiseOnSwapButtonShown(params object[] args)
	{
		if (onSwapButtonShown != null) onSwapButtonShown(args);
	}

	private void Awake()
	{
		onSwapButtonShown += Init;
	}

	private void Init(params object[] args)
	{
		// At least one argument is required, because args[0] is read directly. A first argument
		// that is not a MultiPlayerGame is ignored.
		if (args[0] is MultiPlayerGame)
		{
			mpGame = (MultiPlayerGame)args[0];
			InitUI();
		}
	}

	private void InitUI()
	{
		int maxFreeSwap = MultiPlayerGame.MaxFreeSwapsAllowed;
		// For example, with 3 allowed and 1 used, 2 remain.
		int remainingFreeSwaps = maxFreeSwap - mpGame.CurrentPlayer.NoofSwapsUsed;

		// The free layout is used only when 1 to the maximum number of swaps remain. Any other
		// count shows the coin layout.
		if (remainingFreeSwaps > 0 &&
		    !(remainingFreeSwaps > MultiPlayerGame.MaxFreeSwapsAllowed))
		{
			infoLayout.padding.right = 20;
			infoLayout.spacing = 10;
			infoText.fontSize = 70;
			coinImage.SetActive(false);
			infoText.text = "FREE";
			// Badges from index remainingFreeSwaps on are drawn as used; badges before it are
			// numbered from 1. With 3 allowed and 1 left, badge 1 is lit and the second and third
			// are greyed.
			for (int i = 0; i < maxFreeSwap; i++)
			{
				if (i >= remainingFreeSwaps)
				{
					freeSwapTexts[i].gameObject.SetActive(false);
					freeSwapImages[i].sprite = WordOnAssetLoader.LoadSpriteAssetFromCurrentAtlas(DISBALED_SPRITE);
					freeSwapShadows[i].enabled = true;
					freeSwapUIGradients[i].color1 = disabledColor.colorTop;
					freeSwapUIGradients[i].color2 = disabledColor.colorBottom;
				}
				else
				{
					freeSwapImages[i].gameObject.SetActive(true);
					freeSwapTexts[i].text = (i + 1).ToString();
					freeSwapShadows[i].enabled = false;
					freeSwapUIGradients[i].color1 = enabledColor.colorTop;
					freeSwapUIGradients[i].color2 = enabledColor.colorBottom;
				}
			}
		}
		else
		{
			// Coin layout: negative padding and spacing pull the coin and a larger label together,
			// and every badge is hidden.
			infoLayout.padding.right = -5;
			infoLayout.spacing = -10;
			infoText.fontSize = 90;
			for (int i = 0; i < freeSwapImages.Length; i++)
			{
				freeSwapImages[i].gameObject.SetActive(false);
			}

			coinImage.SetActive(true);
			infoText.text = 35.ToString();
		}
	}

	private void OnDestroy()
	{
		onSwapButtonShown -= Init;
	}
}
