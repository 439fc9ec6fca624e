/*
 * Defines UI themes for Unity: a WELRERENTheme holds a list of Color32 palettes, two base colour
 * indices and one font asset name per text type, and is built by one of three static factory
 * properties; shared font size, spacing and line-height constants sit beside them. A colour is
 * resolved by casting a WELRERENColorType to a position in the palette list and a
 * WELRERENIndexInPalette to a position inside that palette, and opaque black is returned when
 * either is out of range. WELRERENColorInPalette stores such a pair and resolves it against
 * WELRERENThemeEngine.currentTheme on every read, so switching the current theme changes its
 * result. WELRERENGradient and WELRERENImage register a callback with WELRERENThemeEngine in Awake
 * when themed, unregister it in OnDestroy, and use the callback to re-apply palette colours.
 */
using System.Collections.Generic;
using UnityEngine;

namespace WELREREN
{
	/// <summary>
	/// Instances are obtained from the static factory properties, which assign the palettes, base
	/// colours and font names that the public constructor leaves unset; the constructor only fills
	/// the font and text-colour dictionaries.
	/// </summary>
	public class WELRERENTheme
	{
		/// <summary>
		/// Filled in the constructor with one entry per text type. The reference is readonly, but
		/// the dictionary and the font objects in it can still be changed, and each theme instance
		/// holds its own objects.
		/// </summary>
		public readonly Dictionary<WELRERENTextType, WELRERENFontObj> WELRERENFontObjDictionary;

		// ===================================================================================
		//
		// Font Sizes
		//
		// ===================================================================================
		public const float Body1FontSize = 48;
		public const float Body1CharacterSpacing = 1.5f;
		public const float Body1LineHeight = 0f;

		public const float Body2FontSize = 42;
		public const float Body2CharacterSpacing = 0.75f;
		public const float Body2LineHeight = 30;

		public const float Subtitle1FontSize = 48f;
		public const float Subtitle1CharacterSpacing = 0.45f;
		public const float Subtitle1LineHeight = 0f;

		public const float Subtitle2FontSize = 42f;
		public const float Subtitle2CharacterSpacing = 0.3f;
		public const float Subtitle2LineHeight = 0f;

		public const float CaptionFontSize = 36;
		public const float CaptionCharacterSpacing = 1.2f;
		public const float CaptionLineHeight = 0f;

		public const float ButtonFontSize = 42;
		public const float ButtonCharacterSpacing = .3f;
		public const float ButtonLineHeight = 0f;

		public const float OverlineFontSize = 38;
		public const float OverlineCharacterSpacing = 6;
		public const float OverlineLineHeight = 0f;

		/// <summary>
		/// Among H1 to H6, only H6 sets a line height, and H3 and H5 set no character spacing, so
		/// their font objects keep those fields at 0.
		/// </summary>
		public const float H1FontSize = 325;
		public const float H1CharacterSpacing = -4.5f;

		public const float H2FontSize = 180;
		public const float H2CharacterSpacing = -1.5f;

		public const float H3FontSize = 153;

		public const float H4FontSize = 115;
		public const float H4CharacterSpacing = 0.75f;

		public const float H5FontSize = 32;

		public const float H6FontSize = 64;
		public const float H6LineHeight = 0f;
		public const float H6CharacterSpacing = 0.75f;

		/// <summary>
		/// The outer list is indexed by colour type and each array by index in palette. It is
		/// assigned only inside the three factory getters, so a theme made with the public
		/// constructor has none.
		/// </summary>
		private List<Color32[]> _colorPalettes;

		/// <summary>
		/// Both base indices point into the PrimAndSecd palette and are read through
		/// GetBasePrimaryColor and GetBaseSecondaryColor.
		/// </summary>
		private WELRERENIndexInPalette _basePrimaryColor;
		private WELRERENIndexInPalette _baseSecondaryColor;

		/// <summary>
		/// Theme without anything set
		/// </summary>
		public static WELRERENTheme ThemeWOCurrent
		{
			// Each read builds a new instance, so two reads give different objects with equal
			// content. Only Theme and five palettes are set here; the base colour indices keep
			// their enum default and the font asset names stay null.
			get
			{
				WELRERENTheme output = new WELRERENTheme
				{
					Theme = WELRERENThemes.ThemeWOCurrent
				};
				output._colorPalettes = new List<Color32[]>
				{
					new Color32[]
					{
						new Color32(2, 130, 147, 255), //block accents    0
						new Color32(2, 130, 147, 255), //heading           1
						new Color32(2, 130, 147, 255), //active link,btn   2
					},
					new Color32[]
					{
						new Color32(2, 130, 147, 255), //0
						new Color32(2, 130, 147, 255), //1
						new Color32(2, 130, 147, 255), //2
					},
					new Color32[]
					{
						new Color32(0, 0, 0, 255), //0
					},
					new Color32[]
					{
						new Color32(100, 133, 255, 255), //periwinkle blue    0
						new Color32(85, 89, 201, 255), //Iris       1
						new Color32(228, 100, 118, 255), //Fandango dark pink  2
						new Color32(170, 62, 68, 255), //Old rose  maroon   3
						new Color32(50, 212, 122, 255), //Caribbean green     4
						new Color32(2, 153, 81, 255), //dark success green   5
						new Color32(223, 223, 223, 255), //Grey        6
						new Color32(212, 212, 212, 255), //Silver grey wIpower up cardsthiness 7
						new Color32(231, 233, 245, 255), //Very light blue 8
						new Color32(217, 219, 242, 255), //Very light violet 9
						new Color32(74, 176, 253, 255), //Light blue     10
						new Color32(114, 120, 255, 255), //Periwinkle blue 11
						new Color32(0, 218, 250, 255), //power up cyan    12
						new Color32(0, 183, 193, 255), //dark modals cyan 13
						new Color32(103, 108, 232, 255), //modal intro blue Periwinkle blue  14
						new Color32(83, 88, 216, 255), //tutorial energy text 15
						new Color32(127, 107, 212, 255), //SettingsMain Loyalty Pannel Purple 16
						new Color32(153, 134, 240, 255), //Light purple  17
						new Color32(255, 112, 133, 255), //Wild Watermelon  18
						new Color32(204, 38, 65, 255), //Crimson Red 19
						new Color32(240, 240, 255, 255), //wki page list text 20
						new Color32(198, 202, 230, 255), //panel list text 21
						new Color32(115, 145, 231, 255), //Electric Blue 22
						new Color32(76, 91, 197, 255), //connect text 23
						new Color32(48, 206, 120, 255), //Emerald Green  24
						new Color32(15, 168, 92, 255), //power up progress 25
						new Color32(245, 222, 180, 255), //power up wheat aberdeen trader 26
						new Color32(231, 186, 125, 255), //power up tan-ish 27

					},
					new Color32[]
					{
						new Color32(252, 180, 68, 255), //handshake orange  0
						new Color32(251, 151, 88, 255), //Light Salmon 1
						new Color32(255, 101, 175, 255), //     Sweet Pink  2
						new Color32(197, 70, 132, 255), //       Fiery Rose 3
						new Color32(252, 148, 146, 255), //Jelly Bean   4
						new Color32(241, 91, 124, 255), //  Brink Pink   5
						new Color32(254, 255, 255, 255), // White        6
						new Color32(236, 249, 249, 255), // Light blue   7
						new Color32(146, 251, 239, 255), //turquoise  8
						new Color32(120, 251, 196, 255) //Very pale green 9
					},
				};
				return output;
			}
		}

		/// <summary>
		/// WW Theme only (if for some reason current theme can break something like dialogues)
		/// </summary>
		public static WELRERENTheme ThemeWWCurrent
		{
			// A new instance is built on every read, as in the other factories; this is the only
			// factory that sets all five palettes, the base colours and the font asset names
			// together.
			get
			{
				WELRERENTheme output = new WELRERENTheme
				{
					Theme = WELRERENThemes.ThemeWWCurrent
				};

				// Palettes are looked up by the integer value of WELRERENColorType, so the order of
				// these arrays must match that enum. Colours inside an array are looked up by
				// position, so inserting an entry shifts every later index; several trailing index
				// comments here no longer match the position.
				output._colorPalettes = new List<Color32[]>
				{
					new Color32[]
					{
						new Color32(41, 14, 154, 255), //dark violet           0
						new Color32(52, 26, 161, 255), // muted purple         1
						new Color32(65, 36, 185, 255), //Persian Blue          2
						new Color32(97, 69, 216, 255), //Purple Heart          3
						new Color32(108, 79, 227, 255), //Vivid violet          4
						new Color32(128, 102, 235, 255), //Medium purple         5
						new Color32(148, 125, 243, 255), // Slateish purple       6
						new Color32(178, 161, 247, 255), //Pale violetRed Pale   7
						new Color32(208, 197, 251, 255), // Light purple          8
						new Color32(238, 233, 255, 255), // Lavender              9
						new Color32(236, 119, 41, 255), //Pumpkin orange        10
						new Color32(243, 159, 52, 255), // Saffron orange        11
						new Color32(247, 182, 58, 255), //Earthenware orange    12
						new Color32(251, 205, 64, 255), //Moonflower yellow     13
						new Color32(253, 223, 67, 255), //Hunyadi yellow        14
						new Color32(255, 228, 93, 255), //Portafino Yellow      15
						new Color32(255, 232, 120, 255), //Ayellow cream         16
						new Color32(255, 239, 157, 255), //Ivory yellow          17
						new Color32(255, 245, 196, 255), //Cream light yellow    18
						new Color32(255, 251, 231, 255), // Very light cream     19
					},
					new Color32[]
					{
						new Color32(94, 42, 214, 255), // Pale violeturple       0
						new Color32(110, 51, 223, 255), //Purple medium         1
						new Color32(121, 56, 230, 255), // Vivid indigo         2
						new Color32(0, 192, 204, 255), //Vivid cyan            3
						new Color32(32, 201, 209, 255), // Blue cyan            4
						new Color32(76, 211, 216, 255), //Turquoise cyan        5
						new Color32(128, 224, 226, 255), //Very pale cyan       6
						new Color32(32, 201, 209, 255), // Light green cyan     7
						new Color32(0, 225, 240, 255), // Moderate cyan         8
						new Color32(255, 250, 175, 255), //Mellow yellow        9
						new Color32(253, 250, 205, 255), //Pale very yelow      24      
						new Color32(255, 254, 235, 255), //Extremly pale yellow
						new Color32(255, 75, 97, 255), //Bell Red             10
						new Color32(255, 115, 130, 255), //Geranium Pink        11
						new Color32(255, 156, 166, 255), //Coral red            12
						new Color32(255, 207, 218, 255), //Light pale red       13
						new Color32(153, 67, 255, 255), //Electric PurpleP     14
					},
					new Color32[]
					{
						new Color32(255, 255, 255, 255), // white    0
						new Color32(239, 239, 246, 255), // pages
						new Color32(0, 0, 0, 222), // black2ple    1
						new Color32(0, 0, 0, 97), // black2muted  2
						new Color32(0, 0, 0, 138), // black1light  3
						new Color32(255, 67, 67, 255), // red1alert    4
						new Color32(102, 0, 187, 255), //purple3vivid  5
						new Color32(255, 255, 255, 255), // white
						new Color32(255, 255, 255, 97), // white2muted   6
						new Color32(255, 255, 255, 138), // white1light   7
						new Color32(41, 14, 98, 209), // violet1ple     8
						new Color32(224, 224, 224, 255), // grey1light    9
						new Color32(190, 190, 190, 255), // grey3darkly   10
						new Color32(151, 151, 151, 255), // grey2muted    11
						new Color32(41, 14, 98, 209), // violet        12
						new Color32(0, 192, 204, 255), // cyan2        13
						new Color32(84, 223, 173, 255), // teal???       14, 15, 16
						new Color32(0, 205, 135, 255), // teal2        17
						new Color32(34, 31, 32, 255), // black3black   18
						new Color32(230, 69, 69, 255), // red2mild         19
						new Color32(13, 0, 55, 255) //violet3darkmodal  20 
					},
					new Color32[]
					{
						new Color32(0, 207, 78, 255), //green1pale   0
						new Color32(0, 165, 62, 255), // green2         1
						new Color32(87, 65, 168, 255), //purple2muted  2
						new Color32(99, 72, 196, 255), //purple3lavender  3
						new Color32(0, 198, 130, 255), // teal11    4
						new Color32(14, 219, 145, 255), // teal3      6
						new Color32(74, 176, 253, 255), // blue3      7
						new Color32(107, 114, 255, 255), //blue4     8
						new Color32(150, 235, 177, 255), //green4   9
						new Color32(87, 231, 67, 255), //green3      10
						new Color32(217, 217, 217, 255), //grey4light 11
						new Color32(178, 178, 178, 255), //grey5muted  12
						new Color32(235, 253, 255, 255), //blue2light  13
						new Color32(218, 251, 255, 255), //blue1   14
						new Color32(255, 204, 0, 255), //yellow2  15
						new Color32(255, 215, 52, 255), //yellow3muted 16
						new Color32(255, 204, 0, 255), //yellow1pale     17
						new Color32(255, 105, 0, 255), //orange1deep  18
						new Color32(41, 14, 98, 255) //violet2pale 19
					},
					new Color32[]
					{
						new Color32(252, 180, 68, 255), //handshake orange  0
						new Color32(252, 139, 98, 255), //orange3       1
						new Color32(253, 115, 156, 255), //pink3        2
						new Color32(240, 82, 115, 255), // pink2       3
						new Color32(61, 211, 236, 255), // cyan3       4
						new Color32(0, 181, 222, 255), //cyan4       5
						new Color32(255, 107, 107, 255), //red3muted  6
						new Color32(255, 57, 57, 255), // red4alert 7
						new Color32(167, 167, 167, 255), //grey6     8
						new Color32(126, 126, 126, 255), //grey7     9
						new Color32(235, 253, 255, 255), //blue2light 10
						new Color32(218, 251, 255, 255), //blue1 11
						new Color32(227, 192, 255, 255), //purple5    12
						new Color32(179, 159, 236, 255), //purple6    13
						new Color32(249, 205, 203, 255), //Sorbet rose   14
						new Color32(247, 156, 133, 255), //Atomic tangerine 15
						new Color32(242, 227, 153, 255), // blonde 16
						new Color32(255, 186, 109, 255), // topaz 17 
						new Color32(255, 130, 130, 255), //Tulip 18
						new Color32(255, 119, 119, 255), // Geranium 19
						new Color32(109, 208, 139, 255), // Fern 20 
						new Color32(83, 214, 127, 255), //Menthol 21
						new Color32(16, 216, 236, 255), // Electric cyan cta-blue-start
						new Color32(26, 201, 235, 255), // Scuba blue cta-blue-end
						new Color32(193, 137, 239, 255), // Dull mauve cta-purple-start
						new Color32(191, 120, 247, 255), // Light purple cta-purple-end
						new Color32(26, 209, 200, 255), // Vivid turquoise cta-teal-start
						new Color32(6, 206, 190, 255), // Vivid turquoise cta-teal-end
						new Color32(108, 226, 246, 255), // nape-confirm-bg
						new Color32(184, 242, 255, 255) // touran blue
					},
				};

				output._basePrimaryColor = WELRERENIndexInPalette._4; // pale cyan
				output._baseSecondaryColor = WELRERENIndexInPalette._16; // pale violet

				// Only the asset names are stored here; nothing in this class loads a font from
				// them.
				output.Body1FontAssetName = "Roboto-Bold SDF";
				output.Body2FontAssetName = "Roboto-Bold SDF";
				output.Subtitle1FontAssetName = "Roboto-Bold SDF";
				output.Subtitle2FontAssetName = "AvenirNext-Medium SDF";
				output.CaptionFontAssetName = "Roboto-Bold SDF";
				output.ButtonFontAssetName = "AvenirNext-Medium SDF";
				output.OverlineFontAssetName = "AvenirNext-Bold SDF";
				output.H1FontAssetName = "AvenirNext-Regular SDF";
				output.H2FontAssetName = "ArialRoundedMTBold SDF";
				output.H3FontAssetName = "AvenirNext-Bold SDF";
				output.H4FontAssetName = "AvenirNext-Regular SDF";
				output.H5FontAssetName = "AvenirNext-Medium SDF";
				output.H6FontAssetName = "AvenirNext-Bold SDF";

				return output;
			}
		}

		public static WELRERENTheme ThemeOne
		{
			// Sets two palettes only, so any colour type whose integer value is 2 or more resolves
			// to opaque black under this theme.
			get
			{
				WELRERENTheme output = new WELRERENTheme
				{
					Theme = WELRERENThemes.ThemeOne
				};
				output._colorPalettes = new List<Color32[]>
				{
					new Color32[]
					{
						new Color32(2, 130, 147, 255),
						new Color32(2, 130, 147, 255),
						new Color32(2, 130, 147, 255),
					},
					new Color32[]
					{
						new Color32(2, 130, 147, 255),
						new Color32(2, 130, 147, 255),
						new Color32(2, 130, 147, 255),
					}
				};

				// Both indices must exist in the PrimAndSecd palette, which has three entries here;
				// one outside it would make the base colour fall back to black.
				output._basePrimaryColor = WELRERENIndexInPalette._1;
				output._baseSecondaryColor = WELRERENIndexInPalette._1;

				// H2 is the only text type that gets a different font name from the rest.
				output.Body1FontAssetName = "Gotham Medium SDF";
				output.Body2FontAssetName = "Gotham Medium SDF";
				output.Subtitle1FontAssetName = "Gotham Medium SDF";
				output.Subtitle2FontAssetName = "Gotham Medium SDF";
				output.CaptionFontAssetName = "Gotham Medium SDF";
				output.ButtonFontAssetName = "Gotham Medium SDF";
				output.OverlineFontAssetName = "Gotham Medium SDF";
				output.H1FontAssetName = "Gotham Medium SDF";
				output.H2FontAssetName = "Montserrat-Medium SDF";
				output.H3FontAssetName = "Gotham Medium SDF";
				output.H4FontAssetName = "Gotham Medium SDF";
				output.H5FontAssetName = "Gotham Medium SDF";
				output.H6FontAssetName = "Gotham Medium SDF";

				return output;
			}
		}

		/// <summary>
		/// Returns the constant's float value as text through float.ToString, which formats with
		/// the current culture. Example: H1 gives "325", Body2 gives "42". Any value not listed
		/// falls to the default branch and yields Body1's "48".
		/// </summary>
		public static string GetFontSizeOfType(WELRERENTextType textType)
		{
			switch (textType)
			{
				case WELRERENTextType.Body1:
					return Body1FontSize.ToString();
				case WELRERENTextType.Body2:
					return Body2FontSize.ToString();
				case WELRERENTextType.Button:
					return ButtonFontSize.ToString();
				case WELRERENTextType.Caption:
					return CaptionFontSize.ToString();
				case WELRERENTextType.H1:
					return H1FontSize.ToString();
				case WELRERENTextType.H2:
					return H2FontSize.ToString();
				case WELRERENTextType.H3:
					return H3FontSize.ToString();
				case WELRERENTextType.H4:
					return H4FontSize.ToString();
				case WELRERENTextType.H5:
					return H5FontSize.ToString();
				case WELRERENTextType.H6:
					return H6FontSize.ToString();
				case WELRERENTextType.Overline:
					return OverlineFontSize.ToString();
				case WELRERENTextType.Subtitle1:
					return Subtitle1FontSize.ToString();
				case WELRERENTextType.Subtitle2:
					return Subtitle2FontSize.ToString();
				default:
					return Body1FontSize.ToString();
			}
		}

		/// <summary>
		/// Font asset names can be set only inside this class, which means only by the factory
		/// getters.
		/// </summary>
		public string Body1FontAssetName { get; private set; }

		public string Body2FontAssetName { get; private set; }
		public string Subtitle1FontAssetName { get; private set; }
		public string Subtitle2FontAssetName { get; private set; }
		public string CaptionFontAssetName { get; private set; }
		public string ButtonFontAssetName { get; private set; }
		public string OverlineFontAssetName { get; private set; }
		public string H1FontAssetName { get; private set; }
		public string H2FontAssetName { get; private set; }
		public string H3FontAssetName { get; private set; }
		public string H4FontAssetName { get; private set; }
		public string H5FontAssetName { get; private set; }
		public string H6FontAssetName { get; private set; }

		/// <summary>
		/// Each of these expression-bodied properties creates a fresh object on every read, so a
		/// caller that edits the returned object changes neither the constants nor any theme
		/// dictionary.
		/// </summary>
		public static WELRERENFontObj H1FontObj => new WELRERENFontObj()
		{
			fontSize = H1FontSize,
			characterSpacing = H1CharacterSpacing,
		};

		public static WELRERENFontObj H2FontObj => new WELRERENFontObj()
		{
			fontSize = H2FontSize,
			characterSpacing = H2CharacterSpacing,
		};

		public static WELRERENFontObj H3FontObj => new WELRERENFontObj()
		{
			fontSize = H3FontSize,
		};

		public static WELRERENFontObj H4FontObj => new WELRERENFontObj()
		{
			fontSize = H4FontSize,
			characterSpacing = H4CharacterSpacing,
		};

		public static WELRERENFontObj H5FontObj => new WELRERENFontObj()
		{
			fontSize = H5FontSize,
		};

		public static WELRERENFontObj H6FontObj => new WELRERENFontObj()
		{
			fontSize = H6FontSize,
			characterSpacing = H6CharacterSpacing,
			lineHeight = H6LineHeight
		};

		public static WELRERENFontObj Body1FontObj => new WELRERENFontObj()
		{
			fontSize = Body1FontSize,
			characterSpacing = Body1CharacterSpacing,
			lineHeight = Body1LineHeight
		};

		public static WELRERENFontObj Body2FontObj => new WELRERENFontObj()
		{
			fontSize = Body2FontSize,
			characterSpacing = Body2CharacterSpacing,
			lineHeight = Body2LineHeight
		};

		public static WELRERENFontObj Subtitle1FontObj => new WELRERENFontObj()
		{
			fontSize = Subtitle1FontSize,
			characterSpacing = Subtitle1CharacterSpacing,
			lineHeight = Subtitle1LineHeight
		};

		public static WELRERENFontObj Subtitle2FontObj => new WELRERENFontObj()
		{
			fontSize = Subtitle2FontSize,
			characterSpacing = Subtitle2CharacterSpacing,
			lineHeight = Subtitle2LineHeight
		};

		public static WELRERENFontObj CaptionFontObj => new WELRERENFontObj()
		{
			fontSize = CaptionFontSize,
			characterSpacing = CaptionCharacterSpacing,
			lineHeight = CaptionLineHeight
		};

		public static WELRERENFontObj ButtonFontObj => new WELRERENFontObj()
		{
			fontSize = ButtonFontSize,
			characterSpacing = ButtonCharacterSpacing,
			lineHeight = ButtonLineHeight
		};

		public static WELRERENFontObj OverlineFontObj => new WELRERENFontObj()
		{
			fontSize = OverlineFontSize,
			characterSpacing = OverlineCharacterSpacing,
			lineHeight = OverlineLineHeight
		};

		/// <summary>
		/// Converts a string to it's color
		/// </summary>
		/// <param name="hexColorStr">#2882F5</param>
		/// <returns></returns>
		public static Color32 GetColor(string hexColorStr)
		{
			// The success flag from TryParseHtmlString is discarded, so the method returns
			// whatever the out value holds. The Color it yields is converted implicitly to Color32
			// on return.
			ColorUtility.TryParseHtmlString(hexColorStr, out var color);
			return color;
		}


		/// <summary>
		/// Built in the constructor with three fixed opacity levels per dictionary; the medium
		/// levels are derived through OpacityToAlpha from a fraction, while the maximum and minimum
		/// use literal alpha bytes.
		/// </summary>
		public readonly Dictionary<WELRERENBlackTextColorOpacityLevels, Color32> BlackTextColorsDictionary;

		public readonly Dictionary<WELRERENWhiteTextColorOpacityLevels, Color32> WhiteTextColorsDictionary;

		/// <summary>
		/// Gets the primary color for the theme's palette
		/// </summary>
		public Color32 GetBasePrimaryColor => GetSpecificColor(WELRERENColorType.PrimAndSecd, _basePrimaryColor);

		/// <summary>
		/// Gets the secondary color for the theme's palette
		/// </summary>
		public Color32 GetBaseSecondaryColor => GetSpecificColor(WELRERENColorType.PrimAndSecd, _baseSecondaryColor);

		/// <summary>
		/// These are mutable static fields rather than constants, so assigning either one changes
		/// the colour for every reader across all themes.
		/// </summary>
		public static Color32 ErrorTextColor = new Color32(255, 0, 0, 255);
		public static Color32 GreenTextColor = new Color32(9, 178, 97, 255);

		/// <summary>
		/// Uses the same bounds test as GetSpecificColor without fetching the colour. Example: for
		/// a palette of 3 entries, index 2 passes because 3 - 1 &gt;= 2, and index 3 fails.
		/// </summary>
		public bool IsIndexInPalette(WELRERENColorType colorType, WELRERENIndexInPalette indexInPalette)
		{
			return (_colorPalettes.Count > (int) colorType)
			       && (_colorPalettes[(int) colorType].Length - 1 >= (int) indexInPalette);
		}

		/// <summary>
		/// Starts from opaque black and replaces it only when both the palette position and the
		/// colour position fall inside the list. Example: palette position 2 with one entry and
		/// colour index 0 gives that entry, while colour index 1 leaves black.
		/// </summary>
		public Color32 GetSpecificColor(WELRERENColorType colorType, WELRERENIndexInPalette indexInPalette)
		{
			Color32 output = new Color32(0, 0, 0, 255);
			int paletteIndex = (int) colorType;
			int colorIndex = (int) indexInPalette;
			if (_colorPalettes.Count > paletteIndex)
			{
				if (_colorPalettes[paletteIndex].Length - 1 >= colorIndex)
				{
					output = _colorPalettes[paletteIndex][colorIndex];
				}
			}

			return output;
		}

		/// <summary>
		/// Set through the object initializer in each factory getter; GetSpecificColor and the
		/// other lookups do not read it.
		/// </summary>
		public WELRERENThemes Theme { get; set; }

		/// <summary>
		/// Every call builds new dictionaries and new font objects from the static properties, so
		/// theme instances never share these collections.
		/// </summary>
		public WELRERENTheme()
		{
			WELRERENFontObjDictionary = new Dictionary<WELRERENTextType, WELRERENFontObj>()
			{
				{WELRERENTextType.H1, H1FontObj},
				{WELRERENTextType.H2, H2FontObj},
				{WELRERENTextType.H3, H3FontObj},
				{WELRERENTextType.H4, H4FontObj},
				{WELRERENTextType.H5, H5FontObj},
				{WELRERENTextType.H6, H6FontObj},
				{WELRERENTextType.Body1, Body1FontObj},
				{WELRERENTextType.Body2, Body2FontObj},
				{WELRERENTextType.Subtitle1, Subtitle1FontObj},
				{WELRERENTextType.Subtitle2, Subtitle2FontObj},
				{WELRERENTextType.Caption, CaptionFontObj},
				{WELRERENTextType.Button, ButtonFontObj},
				{WELRERENTextType.Overline, OverlineFontObj},
			};

			BlackTextColorsDictionary = new Dictionary<WELRERENBlackTextColorOpacityLevels, Color32>()
			{
				{WELRERENBlackTextColorOpacityLevels.OpacityMax, new Color32(0, 0, 0, 222)},
				{WELRERENBlackTextColorOpacityLevels.OpacityMed, new Color32(0, 0, 0, 0.6f.OpacityToAlpha())},
				{WELRERENBlackTextColorOpacityLevels.OpacityMin, new Color32(0, 0, 0, 97)},
			};

			WhiteTextColorsDictionary = new Dictionary<WELRERENWhiteTextColorOpacityLevels, Color32>()
			{
				{WELRERENWhiteTextColorOpacityLevels.OpacityMax, new Color32(255, 255, 255, 255)},
				{
					WELRERENWhiteTextColorOpacityLevels.OpacityMed,
					new Color32(255, 255, 255, 0.66f.OpacityToAlpha())
				},
				{WELRERENWhiteTextColorOpacityLevels.OpacityMin, new Color32(255, 255, 255, 97)},
			};
		}
	}

	/// <summary>
	/// Being Serializable, its public fields are stored by Unity, so the palette reference and
	/// alpha settings can be edited on any component that holds one.
	/// </summary>
	[System.Serializable]
	public class WELRERENColorInPalette
	{
		public WELRERENColorType colorTyping;
		public WELRERENIndexInPalette colorIndex;

		/// <summary>
		/// Read only when overrideAlphaValue is true, and treated as a percentage from 0 to 100.
		/// </summary>
		public int alphaPercent;

		public bool overrideAlphaValue;

		/// <summary>
		/// Looks the colour up in WELRERENThemeEngine.currentTheme on every read instead of caching
		/// it, so the result follows the current theme. When the alpha is overridden, the
		/// percentage is scaled to a byte and truncated: 50 gives 127.5, stored as 127. The Color32
		/// converts implicitly to Color on return.
		/// </summary>
		public Color color
		{
			get
			{
				Color32 col = WELRERENThemeEngine.currentTheme.GetSpecificColor(colorTyping, colorIndex);
				if (overrideAlphaValue)
				{
					col.a = (byte) (alphaPercent * 255f / 100f);
				}

				return col;
			}
		}

		/// <summary>
		/// Leaves overrideAlphaValue false, so the palette entry's own alpha is kept.
		/// </summary>
		public WELRERENColorInPalette(WELRERENColorType colorType, WELRERENIndexInPalette colorIndexInPalette)
		{
			colorTyping = colorType;
			colorIndex = colorIndexInPalette;
		}

		/// <summary>
		/// Sets overrideAlphaValue so the given percentage replaces the palette alpha whenever the
		/// colour is read.
		/// </summary>
		public WELRERENColorInPalette(WELRERENColorType colorType, WELRERENIndexInPalette colorIndexInPalette, int alphaPercent)
		{
			colorTyping = colorType;
			colorIndex = colorIndexInPalette;
			overrideAlphaValue = true;
			this.alphaPercent = alphaPercent;
		}

		/// <summary>
		/// Resolves through the current theme and writes only red, green and blue as two-digit
		/// uppercase hex, dropping alpha. Example: (2, 130, 147) gives "#028293"; an out-of-range
		/// lookup gives "#000000".
		/// </summary>
		public static string GetHexForColor(WELRERENColorType colorType, WELRERENIndexInPalette indexInPalette)
		{
			WELRERENColorInPalette colorInPalette = new WELRERENColorInPalette(colorType, indexInPalette);
			Color32 color32 = colorInPalette.color;
			return $"#{color32.r:X2}{color32.g:X2}{color32.b:X2}";
		}
	}

	/// <summary>
	/// A plain holder of text metrics; any field not set by a factory property stays at 0.
	/// </summary>
	public class WELRERENFontObj
	{
		public float fontSize;
		public float characterSpacing;
		public float lineHeight;

		public WELRERENFontObj()
		{
		}
	}

	public class WELRERENGradient : Coffee.UIExtensions.UIGradient, IPSUIThemedElement
	{
		/// <summary>
		/// Decides whether the colour getters read from the palette fields or from the values
		/// stored in the base class, and whether Awake registers with the theme engine.
		/// </summary>
		public bool useTheme;

		/// <summary>
		/// When useTheme is true, each of these must be non-null, because the matching colour
		/// getter dereferences it.
		/// </summary>
		public WELRERENColorInPalette m_Color1_In_Palette;
		public WELRERENColorInPalette m_Color2_In_Palette;
		public WELRERENColorInPalette m_Color3_In_Palette;
		public WELRERENColorInPalette m_Color4_In_Palette;

		/// <summary>
		/// Color of the first vertex.
		/// </summary>
		public override UnityEngine.Color color1
		{
			// While themed, the value stored in the base class is ignored but kept, because the
			// setter below still writes to it; turning useTheme off brings that stored value back.
			get
			{
				if (!useTheme)
				{
					return base.color1;
				}

				return m_Color1_In_Palette.color;
			}
			set => base.color1 = value;
		}

		/// <summary>
		/// Color of the second vertex.
		/// </summary>
		public override UnityEngine.Color color2
		{
			get
			{
				if (!useTheme)
				{
					return base.color2;
				}

				return m_Color2_In_Palette.color;
			}
			set => base.color2 = value;
		}

		/// <summary>
		/// Color of the third vertex.
		/// </summary>
		public override UnityEngine.Color color3
		{
			get
			{
				if (!useTheme)
				{
					return base.color3;
				}

				return m_Color3_In_Palette.color;
			}
			set => base.color3 = value;
		}

		/// <summary>
		/// Color of the fourth vertex.
		/// </summary>
		public override UnityEngine.Color color4
		{
			get
			{
				if (!useTheme)
				{
					return base.color4;
				}

				return m_Color4_In_Palette.color;
			}
			set => base.color4 = value;
		}

		/// <summary>
		/// Registration depends on useTheme at Awake time, so setting it later does not subscribe
		/// this component to theme changes.
		/// </summary>
		protected override void Awake()
		{
			base.Awake();
			if (useTheme)
			{
				WELRERENThemeEngine.AddElementToThemeEngine(OnThemedSetup);
			}
		}

		/// <summary>
		/// Marks the graphic's vertices dirty so Unity rebuilds its mesh on the next canvas update,
		/// when the mesh modifiers run again.
		/// </summary>
		public void OnThemedSetup()
		{
			this.graphic.SetVerticesDirty();
		}

		/// <summary>
		/// Removes the callback whether or not Awake added it, so destroyed components are not left
		/// registered with the engine.
		/// </summary>
		protected override void OnDestroy()
		{
			base.OnDestroy();
			WELRERENThemeEngine.RemoveElementFromThemeEngine(OnThemedSetup);
		}
	}

	public class WELRERENImage : UnityEngine.UI.Image, IPSUIThemedElement
	{
		public bool useTheme;
		[SerializeField] public WELRERENColorInPalette themedColor;

		protected override void Awake()
		{
			base.Awake();
			if (useTheme)
			{
				// Only components themed at Awake are registered, matching the gradient's
				// behaviour.
				WELRERENThemeEngine.AddElementToThemeEngine(OnThemedSetup);
			}
		}

		/// <summary>
		/// Checks useTheme again because it may have been cleared after registration; in that case
		/// the image keeps its current colour. Assigning Graphic.color marks the image for redraw.
		/// </summary>
		public void OnThemedSetup()
		{
			if (useTheme)
			{
				this.color = themedColor.color;
			}
		}

		/// <summary>
		/// Unregisters the same method reference that Awake added, so the engine stops calling this
		/// image once it is destroyed.
		/// </summary>
		protected override void OnDestroy()
		{
			base.OnDestroy();
			WELRERENThemeEngine.RemoveElementFromThemeEngine(OnThemedSetup);
		}
	}
}
