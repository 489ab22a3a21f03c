/*
 * Holds the app's shared color palettes as static dictionaries keyed by enums, fills them from hex
 * strings when the class loads, and converts between hex text, comma-separated RGBA text, packed
 * ints and Unity colors. UpdateColorTheme rewrites many palette entries in place according to
 * AppConfig.flavor. It must run before UI code reads the palettes for that theme to show, and
 * entries it does not touch keep their initializer values. HexToColor32 is the one parser behind
 * HexToColor, the palette initializers and the fallback in GetColorFromRGBAstr; it reports
 * malformed input through Dbg.LogDevWarning and returns transparent black. The remaining methods
 * make random or hue-shifted colors with UnityEngine.Random and Unity's HSV helpers.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;
using Random = UnityEngine.Random;

namespace Cyvibex.Utils {
    public class ColorUtils : CyvibexController {
        public enum DrawMode {
            None,
            Wizard,
            Paint,
            PaintC,
            Fill,
            FloodFill,
            Erase,
            Print,
            Pattern,
            CustomBrush
        }

        /// <summary>
        /// Each palette maps an enum to a Color value. Color is a struct, so readers get a copy,
        /// and code that cached an entry will not see later changes made by UpdateColorTheme.
        /// </summary>
        public static Dictionary<ButtonColors, Color> buttonColors = new Dictionary<ButtonColors, Color> {
            {ButtonColors.Red, HexToColor("#e06934ff")},
            {ButtonColors.RedDisabled, HexToColor("#8e594dff")},
            {ButtonColors.Blue, HexToColor("#3eb3dfff")},
            {ButtonColors.BlueDisabled, HexToColor("#4d757aff")},
            {ButtonColors.Green, HexToColor("#539b31ff")},
            {ButtonColors.GreenDisabled, HexToColor("#537541ff")},
            {ButtonColors.Yellow, HexToColor("#ffb000ff")},
            {ButtonColors.YellowDisabled, HexToColor("#ba9242ff")},
            {ButtonColors.Gray, HexToColor("#87827bff")},
            {ButtonColors.Black, HexToColor("#333333ff")},
            {ButtonColors.Brown, HexToColor("#85654Eff")},
            {ButtonColors.Teal, HexToColor("#3BABA9ff")},
            {ButtonColors.Dark, HexToColor("#333333ff")},
        };

        /// <summary>
        /// Main palette; UpdateColorTheme and the dsColors initializer read entries from it by key,
        /// so those keys must stay present.
        /// </summary>
        public static Dictionary<CyvibexColors, Color> cyvibexColors = new Dictionary<CyvibexColors, Color> {
            {CyvibexColors.Red,HexToColor("#e06934ff")},
            {CyvibexColors.Blue,HexToColor("#3eb3dfff")},
            {CyvibexColors.Green,HexToColor("#2c8717ff")},
            {CyvibexColors.Yellow,HexToColor("#ffce00ff")},
            {CyvibexColors.White,HexToColor("#ffffffff")},
            {CyvibexColors.ShadeWhite,HexToColor("#fff0e3ff")},
            {CyvibexColors.WhiteTransp,HexToColor("#ffffff4c")},
            {CyvibexColors.ColdGray,HexToColor("#818987ff")},
            {CyvibexColors.WarmGray,HexToColor("#87827bff")},
            {CyvibexColors.Black,HexToColor("#333333ff")},
            {CyvibexColors.DarkBlack,HexToColor("#111111ff")},
            {CyvibexColors.BlackTransp,HexToColor("#1919198c")},
            {CyvibexColors.Brown,HexToColor("#85654Eff")},
            {CyvibexColors.DarkBrown,HexToColor("#68584Dff")},
            {CyvibexColors.BrownTransp,HexToColor("#6C4C3C45")},
            {CyvibexColors.ColdBrown,HexToColor("#897971ff")},
            {CyvibexColors.WarmBrown,HexToColor("#936A4Fff")},
            {CyvibexColors.Cyan,HexToColor("#3BABA9ff")},
            {CyvibexColors.TextDefault,HexToColor("#333333")},
            {CyvibexColors.TextDisabled,HexToColor("#808080")},
            {CyvibexColors.TextDark,HexToColor("#111111")},
            {CyvibexColors.TextAlternative,HexToColor("#666666")},
            {CyvibexColors.TextInverse,HexToColor("#FFFFFF")},
            {CyvibexColors.TextHeader,HexToColor("#333333")},
            {CyvibexColors.ThumbBorder,HexToColor("#FFFFFF")},
            {CyvibexColors.ThumbSelectedBorder,HexToColor("#3BABA9")},
            {CyvibexColors.TaskDone,HexToColor("#ffce00")},
            {CyvibexColors.TaskUncovered,HexToColor("#87827bff")},
            {CyvibexColors.TaskClosed,HexToColor("#87827b50")},
            {CyvibexColors.TaskHighlight,HexToColor("#FFFFFF")},
            {CyvibexColors.PanelGradientStart,HexToColor("#FCEAC800")},
            {CyvibexColors.PanelGradientEnd,HexToColor("#D9B378")},
            {CyvibexColors.DefaultBackground,HexToColor("#fff0e3ff")},
            {CyvibexColors.NaviButtonHighlight,HexToColor("#fffffff")},
            {CyvibexColors.AchievementIconBack,HexToColor("FFC786") },
            {CyvibexColors.InputTextDefaultBack,new Color(1, 1, 1, .4f)},
            {CyvibexColors.DragHandle,HexToColor("#85654E80")},
            {CyvibexColors.ProgressIndicator,HexToColor("#3eb3dfff")},
            {CyvibexColors.ProgressBack,HexToColor("#87827bff")},
            {CyvibexColors.DrawMenuDefault,HexToColor("#85654eff")},
            {CyvibexColors.DrawMenuDisabled,HexToColor("#cfb099ff")},
            {CyvibexColors.MediaIconTitle,HexToColor("#ffffff")},
            {CyvibexColors.MediaIconDescription ,HexToColor("#f8d7a3ff")},
            {CyvibexColors.ResultStarBorder,HexToColor("#fff0e3ff")},
            {CyvibexColors.Step1,HexToColor("#FFE12Fff")},
            {CyvibexColors.Step2,HexToColor("#F0B502ff")},
            {CyvibexColors.SunIconAttention,HexToColor("#e25700ff")},
            {CyvibexColors.StrokeCold,HexToColor("#818987ff")},
            {CyvibexColors.BrownCell,HexToColor("#C8A887ff")},
            {CyvibexColors.BlueFeint,HexToColor("#3eb3df80")}
        };

        public static Dictionary<ScoreColors, Color> scoreColors = new Dictionary<ScoreColors, Color> {
            {ScoreColors.Yellow,HexToColor("#fced1eff")},
            {ScoreColors.White,HexToColor("#ffffffff")},
            {ScoreColors.ColdGray,HexToColor("#8ea3acff")},
        };

        /// <summary>
        /// Static field initializers run in textual order, so this must stay below cyvibexColors.
        /// It copies values at load time, and UpdateColorTheme refreshes them after it changes the
        /// source palette.
        /// </summary>
        public static Dictionary<DifficultySelectorColors, Color> dsColors = new Dictionary<DifficultySelectorColors, Color> {
            {DifficultySelectorColors.LevelBack,cyvibexColors[CyvibexColors.Brown]},
            {DifficultySelectorColors.LevelText,cyvibexColors[CyvibexColors.White]},
            {DifficultySelectorColors.LevelTextSelected,cyvibexColors[CyvibexColors.Yellow]},
            {DifficultySelectorColors.PanelText,cyvibexColors[CyvibexColors.TextDefault]},
            {DifficultySelectorColors.PanelTextHighlighted,cyvibexColors[CyvibexColors.Blue]},
            {DifficultySelectorColors.SwipeButton,cyvibexColors[CyvibexColors.Brown] * new Vector4(1, 1, 1, .5f)},
            {DifficultySelectorColors.TextSelected,cyvibexColors[CyvibexColors.White]},
            {DifficultySelectorColors.TextUnselected,cyvibexColors[CyvibexColors.TextDefault]},
        };

        /// <summary>
        /// Assignments are ordered so that derived entries read sources already updated: Red comes
        /// before ThumbSelectedBorder and NaviButtonHighlight, TextDefault before ProgressBack, and
        /// all cyvibexColors before dsColors. Sources are constants or entries this method sets
        /// earlier or never changes, so calling it twice with the same flavor gives the same
        /// result.
        /// </summary>
        public static void UpdateColorTheme() {
            bool isGod4Kids = AppConfig.flavor == AppConfig.Flavor.God4Kids;

            // Each line picks the God4Kids value or the default-theme value; strings without '#'
            // work because HexToColor32 only strips the sign when present.
            buttonColors[ButtonColors.Red] = HexToColor(isGod4Kids ? "FB1853" : "e25700");
            buttonColors[ButtonColors.RedDisabled] = HexToColor(isGod4Kids ? "815460" : "B5795F");
            buttonColors[ButtonColors.Blue] = HexToColor(isGod4Kids ? "358CFD" : "3BABA9");
            buttonColors[ButtonColors.BlueDisabled] = HexToColor(isGod4Kids ? "3E6F95" : "89AEAD");
            buttonColors[ButtonColors.Yellow] = HexToColor(isGod4Kids ? "FFD145" : "#F0B502");
            buttonColors[ButtonColors.YellowDisabled] = HexToColor(isGod4Kids ? "F1DEA5" : "CDA247");
            buttonColors[ButtonColors.Gray] = HexToColor("B5A895");

            cyvibexColors[CyvibexColors.Red] = HexToColor(isGod4Kids ? "FB1853" : "e25700");
            cyvibexColors[CyvibexColors.Blue] = HexToColor(isGod4Kids ? "358CFD" : "00aca9");
            cyvibexColors[CyvibexColors.Yellow] = HexToColor(isGod4Kids ? "FFD145" : "#F0B502");
            cyvibexColors[CyvibexColors.ShadeWhite] = HexToColor("FCEAC8");
            cyvibexColors[CyvibexColors.WarmGray] = HexToColor("B5A895");
            // The non-God4Kids text color copies Brown, which this method never rewrites.
            cyvibexColors[CyvibexColors.TextDefault] = isGod4Kids ? HexToColor("2A5183") : cyvibexColors[CyvibexColors.Brown];
            cyvibexColors[CyvibexColors.TextDisabled] = isGod4Kids ? HexToColor("2A5183") : HexToColor("9A8779");
            cyvibexColors[CyvibexColors.TextDark] = cyvibexColors[CyvibexColors.DarkBrown];
            cyvibexColors[CyvibexColors.TextAlternative] = cyvibexColors[CyvibexColors.ColdBrown];
            cyvibexColors[CyvibexColors.TextInverse] = cyvibexColors[CyvibexColors.White];
            cyvibexColors[CyvibexColors.TextHeader] = cyvibexColors[CyvibexColors.Brown];
            cyvibexColors[CyvibexColors.ThumbBorder] = cyvibexColors[CyvibexColors.Brown];
            cyvibexColors[CyvibexColors.ThumbSelectedBorder] = isGod4Kids ? cyvibexColors[CyvibexColors.Red] : cyvibexColors[CyvibexColors.White];
            cyvibexColors[CyvibexColors.TaskDone] = HexToColor("FFE12F");
            cyvibexColors[CyvibexColors.TaskUncovered] = HexToColor("DCCCAFFF");
            cyvibexColors[CyvibexColors.TaskClosed] = cyvibexColors[CyvibexColors.ShadeWhite];
            cyvibexColors[CyvibexColors.TaskHighlight] = cyvibexColors[CyvibexColors.White];
            cyvibexColors[CyvibexColors.PanelGradientStart] = HexToColor("FCEAC800");
            cyvibexColors[CyvibexColors.PanelGradientEnd] = HexToColor("D9B378");
            cyvibexColors[CyvibexColors.DefaultBackground] = HexToColor(isGod4Kids ? "36A7DF" : "#fff0e3ff");
            cyvibexColors[CyvibexColors.NaviButtonHighlight] = isGod4Kids ? cyvibexColors[CyvibexColors.Red] : HexToColor("#ffffff");
            cyvibexColors[CyvibexColors.AchievementIconBack] = HexToColor("FFC786");
            cyvibexColors[CyvibexColors.InputTextDefaultBack] = new Color(1, 1, 1, .4f);
            // Derived from Brown with half alpha instead of being parsed from hex.
            cyvibexColors[CyvibexColors.DragHandle] = cyvibexColors[CyvibexColors.Brown] * new Vector4(1, 1, 1, .5f);
            cyvibexColors[CyvibexColors.ProgressIndicator] = isGod4Kids ? cyvibexColors[CyvibexColors.Red] : cyvibexColors[CyvibexColors.Blue];
            cyvibexColors[CyvibexColors.ProgressBack] = isGod4Kids ? cyvibexColors[CyvibexColors.TextDefault] : cyvibexColors[CyvibexColors.Brown];
            cyvibexColors[CyvibexColors.DrawMenuDefault] = cyvibexColors[CyvibexColors.Brown];
            cyvibexColors[CyvibexColors.DrawMenuDisabled] = HexToColor("CFB099");
            cyvibexColors[CyvibexColors.ResultStarBorder] = cyvibexColors[isGod4Kids ? CyvibexColors.White : CyvibexColors.ShadeWhite];

            // dsColors holds copies of the old values, so it is re-derived here after the
            // cyvibexColors changes.
            dsColors[DifficultySelectorColors.LevelBack] = cyvibexColors[CyvibexColors.Brown];
            dsColors[DifficultySelectorColors.LevelText] = cyvibexColors[CyvibexColors.White];
            dsColors[DifficultySelectorColors.LevelTextSelected] = cyvibexColors[CyvibexColors.Yellow];
            dsColors[DifficultySelectorColors.PanelText] = cyvibexColors[CyvibexColors.TextDefault];
            dsColors[DifficultySelectorColors.PanelTextHighlighted] = cyvibexColors[CyvibexColors.Blue];
            dsColors[DifficultySelectorColors.SwipeButton] = cyvibexColors[CyvibexColors.Brown] * new Vector4(1, 1, 1, .5f);
        }

        /// <summary>
        /// Color32 converts implicitly to Color, dividing each byte by 255.
        /// </summary>
        public static Color HexToColor(string hex, string tag = "") {
            return HexToColor32(hex, tag);
        }

        /// <summary>
        /// Accepts 6 (RGB) or 8 (RGBA) hex digits after all '#' signs are removed; "#336699" gives
        /// r=51, g=102, b=153 and alpha 255 because the length is not 8.
        /// </summary>
        public static Color32 HexToColor32(string hex, string tag = "") {
            // Null or empty input is parsed as all-zero channels instead of being reported.
            if (string.IsNullOrEmpty(hex)) hex = "#00000000";
            bool isError = false;
            hex = hex.Replace("#", "");
            // Fewer than six digits, or any non-hex character, counts as malformed.
            isError = hex.Length < 6;
            if (!isError)
                isError = !OnlyHexInString(hex);
            if (isError) {
                string taskId = Main.lastActiveTask.ToString();
                Dbg.LogDevWarning("HexToColor32 : string is not html Color! = '" + hex + "' taskId = " + tag, "strNotHtmlColor", hex);
                // Malformed input returns default Color32 with every channel zero, so it renders
                // fully transparent.
                return new Color32();
            }
            byte r = 255;
            // The hex check above ensures these substrings parse, so the initial 255 values are
            // overwritten by the parsed bytes.
            byte.TryParse(hex.Substring(0, 2), NumberStyles.HexNumber, null, out r);
            byte g = 255;
            byte.TryParse(hex.Substring(2, 2), NumberStyles.HexNumber, null, out g);
            byte b = 255;
            byte.TryParse(hex.Substring(4, 2), NumberStyles.HexNumber, null, out b);
            byte a = 255;
            // Alpha is parsed only for exactly eight digits. Any other length of six or more keeps
            // alpha 255 and ignores characters past the sixth.
            if (hex.Length == 8)
                byte.TryParse(hex.Substring(6, 2), NumberStyles.HexNumber, null, out a);
            return new Color32(r, g, b, a);
        }

        /// <summary>
        /// Matches only non-empty strings made entirely of hex digits; an empty string fails
        /// because of the '+'.
        /// </summary>
        public static bool OnlyHexInString(string test) {
            return Regex.IsMatch(test, @"\A\b[0-9a-fA-F]+\b\Z");
        }

        /// <summary>
        /// Accepts either four comma-separated decimal channels or a hex string. Input that does
        /// not split into exactly four non-empty parts goes to HexToColor32 with logTag.
        /// </summary>
        public static Color GetColorFromRGBAstr(string taskItemsFontColor, string logTag = "") {
            Color32 fontColor = new Color32();
            if (string.IsNullOrEmpty(taskItemsFontColor) == false) {
                string[] parts = taskItemsFontColor.Split(new char[] { ',' }, System.StringSplitOptions.RemoveEmptyEntries);
                if (parts.Length == 4) {
                    int r = 255;
                    // int.TryParse writes 0 on failure, so a non-numeric channel becomes 0.
                    // Out-of-range numbers are clamped: "255,128,0,300" gives alpha 255, and "-5"
                    // would give 0.
                    int.TryParse(parts[0], out r);
                    r = Mathf.Clamp(r, 0, 255);
                    int g = 255;
                    int.TryParse(parts[1], out g);
                    g = Mathf.Clamp(g, 0, 255);
                    int b = 255;
                    int.TryParse(parts[2], out b);
                    b = Mathf.Clamp(b, 0, 255);
                    int a = 255;
                    int.TryParse(parts[3], out a);
                    a = Mathf.Clamp(a, 0, 255);
                    fontColor.r = (byte)r;
                    fontColor.g = (byte)g;
                    fontColor.b = (byte)b;
                    fontColor.a = (byte)a;
                } else {
                    fontColor = HexToColor32(taskItemsFontColor, logTag);
                }
            }
            // Null or empty input returns transparent black without logging.
            return fontColor;
        }

        /// <summary>
        /// Always emits eight uppercase digits in RRGGBBAA order; (51,102,153,255) gives
        /// "#336699FF", which HexToColor32 reads back to the same bytes.
        /// </summary>
        public static string ColorToHex(Color32 color, bool numberSign = true) {
            return (numberSign?"#":"") +
                color.r.ToString("X2") +
                color.g.ToString("X2") +
                color.b.ToString("X2") +
                color.a.ToString("X2");
        }

        /// <summary>
        /// Packs the channels into one int with alpha in the top byte. For alpha 255, bit 31 is set
        /// and the result is negative: argb(255,0,0,255) is -16776961. Inputs are not masked, so
        /// only values in 0–255 keep the channels apart.
        /// </summary>
        public static int argb(int alpha, int red, int green, int blue) {
            return (alpha << 24) | (red << 16) | (green << 8) | blue;
        }

        /// <summary>
        /// A single-argument call binds here rather than to the optional-parameter overload, so
        /// saturation and value are fixed at 1 via Random.Range(1,1) and only hue varies.
        /// </summary>
        public static Color RandomColor(Vector2 hueRange) {
            return RandomColor(hueRange, Vector2.one, Vector2.one);
        }

        public static Color RandomColor(Vector2 hueRange = default,
            Vector2 satRange = default,
            Vector2 valRange = default) {
            // A zero vector, whether omitted or passed explicitly, is replaced by (0,1), the full
            // HSV range. Ranges go straight to Random.Range, which includes both ends for floats.
            hueRange = hueRange == default ? Vector2.up : hueRange;
            satRange = satRange == default ? Vector2.up : satRange;
            valRange = valRange == default ? Vector2.up : valRange;
            return Color.HSVToRGB(Random.Range(hueRange.x, hueRange.y),
                Random.Range(satRange.x, satRange.y),
                Random.Range(valRange.x, valRange.y));
        }

        /// <summary>
        /// Shifts hue forward by step, clamped to 0–1, and wraps once past 1: hue 0.95 with step
        /// 0.1 becomes 0.05. Saturation and value are kept, but HSVToRGB returns alpha 1, so the
        /// input's alpha is dropped.
        /// </summary>
        public static Color RainbowColor(Color from, float step = 0.1f) {
            Vector3 H = new Vector3();
            Color.RGBToHSV(from, out H.x, out H.y, out H.z);

            H.x += Mathf.Clamp(step, 0f, 1f);
            if (H.x > 1f) H.x -= 1f;

            return Color.HSVToRGB(H.x, H.y, H.z);
        }
    }
}
