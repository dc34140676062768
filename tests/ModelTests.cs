/*
 * Tests call PinyinConverter and TextAlignmentHelper directly. Private MainViewModel methods are
 * reached by reflection through CallPrivate, each call on a new view model so no state carries
 * over. They check initials, the grid and padding helpers, tone-number-to-mark rules and the
 * handling of highlight markers in Word paragraphs.
 */
using System;
using System.Linq;
using System.Reflection;
using ChinesePinyinConverter.Models;
using ChinesePinyinConverter.ViewModels;
using DocumentFormat.OpenXml.Wordprocessing;
using Xunit;
using static ChinesePinyinConverter.Tests.ConversionTests;

namespace ChinesePinyinConverter.Tests
{
    /// <summary>
    /// 供其他调用方使用的模型方法，以及转换所依赖的规则
    /// </summary>
    public class ModelTests
    {
        private static object? CallPrivate(string method, params object[] arguments)
        {
            // Invoke returns the boxed result, so string-returning methods compare directly with
            // Assert.Equal, and void methods return null.
            return typeof(MainViewModel).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance)!
                .Invoke(new MainViewModel(), arguments);
        }

        [Fact]
        public void GetFirstLetterPacksInitials()
        {
            // Initials are joined with no separator, and the full-width comma passes through
            // unchanged.
            Assert.Equal("NH，SJ", new PinyinConverter().GetFirstLetter("你好，世界", false, "大写"));
        }

        [Fact]
        public void FormatAsGridDrawsBorderedCellsInTheChosenOrder()
        {
            Func<char, string> pinyin = ch => ch == '你' ? "nǐ" : "hǎo";

            // gridSize under 6 is raised to 6: cells of 4 characters
            Assert.Equal(new[] { "+----+----+", "| 你  | 好  |", "+----+----+", "| nǐ |hǎo |", "+----+----+" },
                TextAlignmentHelper.FormatAsGrid("你好", pinyin, 3, true).Split(Environment.NewLine));
            Assert.Equal("| nǐ |hǎo |", TextAlignmentHelper.FormatAsGrid("你好", pinyin, 6).Split(Environment.NewLine)[1]);
        }

        [Fact]
        public void GenerateSpacedPinyinPadsToTheCharactersWidth()
        {
            // The pinyin is padded only on the right, giving five characters in all.
            Assert.Equal("nǐ   ", TextAlignmentHelper.GenerateSpacedPinyin("nǐ", "你好"));
        }

        [Fact]
        public void CenterTextPadsOddSpaceOnTheRightAndCutsToWidth()
        {
            // Here "ni" leaves three spare places: one goes left and two go right. Text longer
            // than the width keeps its first characters, so "pinyin" at width 3 gives "pin".
            Assert.Equal(" ni  ", TextAlignmentHelper.CenterText("ni", 5));
            Assert.Equal("pin", TextAlignmentHelper.CenterText("pinyin", 3));
        }

        [Fact]
        public void ToneNumberToMarkDropsNeutralOrMissingDigitsAndMarksU()
        {
            Assert.Equal("wǒ men", Converted("我们").OutputText);
            // Tone 5 and a missing digit both give the bare syllable, and "ng2" stays unmarked
            // because it has no vowel to carry the mark.
            Assert.Equal("ma", CallPrivate("ConvertToneNumberToMark", "ma5"));
            Assert.Equal("ma", CallPrivate("ConvertToneNumberToMark", "ma"));
            Assert.Equal("ng", CallPrivate("ConvertToneNumberToMark", "ng2"));
            Assert.Equal("nǚ", CallPrivate("ConvertToneNumberToMark", "nü3"));
            // PinyinConverter has its own private ConvertToneNumberToMark, checked here to give
            // the same ü result as the view model's.
            Assert.Equal("nǚ", typeof(PinyinConverter).GetMethod("ConvertToneNumberToMark", BindingFlags.NonPublic | BindingFlags.Instance)!
                .Invoke(new PinyinConverter(), new object[] { "nü3" }));
        }

        [Fact]
        public void UnclosedHighlightMarkerStaysPlainText()
        {
            var paragraph = new Paragraph();

            // A "@@" with no closing "##" must not start a highlight: the text before it becomes
            // one run and the rest stays as literal text in a second run.
            CallPrivate("ProcessHighlightMarkersInLine", paragraph, "nǐ\t@@hǎo", true);

            Assert.Equal(new[] { "nǐ\t", "@@hǎo" }, paragraph.Elements<Run>().Select(run => run.InnerText));
            Assert.Empty(paragraph.Descendants<Highlight>());
        }
    }
}
