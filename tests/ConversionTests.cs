/*
 * Each test sets up a MainViewModel and reads OutputText, which is expected to change whenever
 * InputText or an option changes, including an option set after the text (see the Separator test).
 * Options are passed as the same Chinese strings the window offers. Converted is the shared setup
 * helper that ExportTests and ModelTests import with using static.
 */
using System;
using ChinesePinyinConverter.ViewModels;
using Xunit;

namespace ChinesePinyinConverter.Tests
{
    /// <summary>
    /// 拼音转换：MainViewModel 按窗口的设置方式使用
    /// </summary>
    public class ConversionTests
    {
        /// <summary>
        /// 如窗口一样先选择选项，再输入文字
        /// </summary>
        internal static MainViewModel Converted(string input, string mode = "带声调", string format = "标准格式", string letterCase = "小写", bool polyphone = false)
        {
            // The options are set in the initializer before InputText is assigned, so the
            // conversion runs with every option already in place; the tests that construct the
            // view model directly instead rely on its defaults (tone marks, space-separated
            // standard layout).
            var viewModel = new MainViewModel
            {
                SelectedConvertMode = mode,
                SelectedOutputFormat = format,
                FirstLetterCase = letterCase,
                SupportPolyphone = polyphone
            };
            viewModel.InputText = input;
            return viewModel;
        }

        [Fact]
        public void ToneMarksInStandardLayout()
        {
            var viewModel = new MainViewModel { InputText = "你好" };

            Assert.Equal("nǐ hǎo", viewModel.OutputText);
        }

        [Fact]
        public void ChosenSeparatorJoinsSyllables()
        {
            var viewModel = Converted("你好");

            // The separator changes after the text is already converted, so this passes only if
            // changing Separator alone regenerates OutputText.
            viewModel.Separator = "-";

            Assert.Equal("nǐ-hǎo", viewModel.OutputText);
        }

        [Fact]
        public void BlankInputClearsTheOutput()
        {
            var viewModel = Converted("你好");

            // Whitespace-only text, including newline and tab, must give an empty string, not
            // blank lines or separators.
            viewModel.InputText = " \n\t";

            Assert.Equal("", viewModel.OutputText);
        }

        [Fact]
        public void ClearCommandEmptiesInputAndOutput()
        {
            var viewModel = Converted("你好");

            viewModel.ClearCommand.Execute(null);

            Assert.Equal("", viewModel.InputText);
            Assert.Equal("", viewModel.OutputText);
        }

        [Fact]
        public void WithoutTones()
        {
            Assert.Equal("ni hao", Converted("你好", "不带声调").OutputText);
        }

        [Fact]
        public void FirstLettersInStandardLayout()
        {
            Assert.Equal("n h", Converted("你好", "首字母").OutputText);
            Assert.Equal("N H", Converted("你好", "首字母", letterCase: "大写").OutputText);
        }

        [Fact]
        public void TextBeforeAndAfterLayouts()
        {
            Assert.Equal("你(nǐ) 好(hǎo)", Converted("你好", format: "文字在前").OutputText);
            Assert.Equal("nǐ(你) hǎo(好)", Converted("你好", format: "文字在后").OutputText);
        }

        [Fact]
        public void AlignedLayoutBreaksAfterPunctuationAndDropsBlankLines()
        {
            // The expected rows show a break after the full-width comma, the space after it gone,
            // and the empty line between the CRLF pairs dropped. Each segment becomes a character
            // row and a pinyin row joined by tabs, and the comma leaves an empty pinyin cell,
            // hence the trailing tab in "nǐ\thǎo\t".
            var rows = Converted("你好， 世界\r\n\r\n中", format: "文字在上").OutputText.Split(Environment.NewLine);

            Assert.Equal(new[] { "你\t好\t，", "nǐ\thǎo\t", "世\t界", "shì\tjiè", "中", "zhōng" }, rows);
        }

        [Fact]
        public void PolyphonesShowEveryReadingBetweenMarkers()
        {
            // Only a character with several readings is wrapped: 你 stays plain, while 好 lists
            // hǎo,hào between @@ and ##. In first-letter mode the initials of 长's readings are
            // listed the same way.
            Assert.Equal("nǐ @@hǎo,hào##", Converted("你好", polyphone: true).OutputText);
            Assert.Equal("@@z,c##", Converted("长", "首字母", polyphone: true).OutputText);
        }

        [Fact]
        public void StandardLayoutPlacesMarksAndKeepsLineBreaks()
        {
            // A bare \n in the input is expected to come out as Environment.NewLine.
            Assert.Equal("jiù lǜ xióng" + Environment.NewLine + "nǐ", Converted("就绿熊\n你").OutputText);
        }

        [Fact]
        public void ToneNumbersFollowThePlacedMark()
        {
            // a, iu, ui, iong, ou, üe
            Assert.Equal("ha3o liu4 gui4 xio2ng zo3u lve4", Converted("好六贵熊走略", "声调数字").OutputText);
        }

        [Fact]
        public void AlignedLayoutsMarkV()
        {
            Assert.Equal("就\t绿\t熊" + Environment.NewLine + "jiù\tlǜ\txióng", Converted("就绿熊", format: "文字在上").OutputText);
            // In the characters-below layout the pinyin row comes first, and tone-number mode
            // writes ü as v, giving lv4.
            Assert.Equal("jiu4\tlv4\txio2ng" + Environment.NewLine + "就\t绿\t熊", Converted("就绿熊", "声调数字", "文字在下").OutputText);
        }

        [Fact]
        public void UpperCaseInitialsInTextBeforeAndAfter()
        {
            // The uppercase option also applies to initials inside the bracketed layouts.
            Assert.Equal("你(N) 好(H)", Converted("你好", "首字母", "文字在前", "大写").OutputText);
            Assert.Equal("N(你) H(好)", Converted("你好", "首字母", "文字在后", "大写").OutputText);
        }
    }
}
