/*
 * Excel tests call private MainViewModel export methods by reflection on a fresh worksheet. Word
 * tests call the public export methods on a temporary .docx, check that it passes OpenXML
 * validation, and inspect a copy of its body. Each view model is set up with
 * ConversionTests.Converted, so the options are the ones the preview uses. Excel aligned export is
 * given OutputText, and Word export is given InputText.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using ChinesePinyinConverter.ViewModels;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Validation;
using DocumentFormat.OpenXml.Wordprocessing;
using OfficeOpenXml;
using Xunit;
using static ChinesePinyinConverter.Tests.ConversionTests;

namespace ChinesePinyinConverter.Tests
{
    /// <summary>
    /// Excel 与 Word 导出：保存对话框之后写入的内容
    /// </summary>
    public class ExportTests
    {
        /// <summary>
        /// 如 ExportToExcel 一样，在新 ExcelPackage 的工作表上调用私有导出方法
        /// </summary>
        private static ExcelWorksheet ExportToWorksheet(MainViewModel viewModel, string method, params object[] arguments)
        {
            // The worksheet goes first in the argument array, so the reflected method must take
            // (worksheet, ...extra arguments). If GetMethod finds nothing, the null-forgiving call
            // throws a NullReferenceException, and any exception from the export arrives wrapped
            // in a TargetInvocationException.
            var worksheet = new ExcelPackage().Workbook.Worksheets.Add("拼音导出");
            typeof(MainViewModel).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance)!
                .Invoke(viewModel, new object[] { worksheet }.Concat(arguments).ToArray());
            return worksheet;
        }

        private static string[] Row(ExcelWorksheet worksheet, int row, int columns)
        {
            // EPPlus cells are 1-based, and Text gives the displayed string, which is empty for an
            // unset cell, so a short row reads as trailing "" entries.
            return Enumerable.Range(1, columns).Select(column => worksheet.Cells[row, column].Text).ToArray();
        }

        private static Body ExportToWord(Action<string> export)
        {
            // A Guid file name keeps tests that run in parallel from sharing one file.
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".docx");
            try
            {
                export(path);
                using var document = WordprocessingDocument.Open(path, false);
                // Validate returns the schema errors it finds, so an empty result means the
                // exported package is well-formed.
                Assert.Empty(new OpenXmlValidator().Validate(document));
                // The body is deep-cloned because the return value is computed before the using
                // disposes the document and before finally deletes the file; the clone stays
                // readable afterwards.
                return (Body)document.MainDocumentPart!.Document!.Body!.CloneNode(true);
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void ExcelRegularLayoutOneLineARow()
        {
            var viewModel = Converted("你好\n世界");

            var worksheet = ExportToWorksheet(viewModel, "ExportRegularFormatToExcel", viewModel.InputText);

            // Row 3 is checked to be empty, which shows that two input lines write exactly two
            // rows, one line per cell.
            Assert.Equal(new[] { "nǐ hǎo", "shì jiè", "" }, new[] { 1, 2, 3 }.Select(row => worksheet.Cells[row, 1].Text));
        }

        [Theory]
        [InlineData("文字在上", 1, 2)]
        [InlineData("文字在下", 2, 1)]
        public void ExcelAlignedLayoutsKeepPinyinUnderItsCharacter(string format, int characterRow, int pinyinRow)
        {
            // ExportToExcel passes OutputText
            var viewModel = Converted("你好！世界", format: format, polyphone: true);

            // With polyphones on, 好 takes two columns, one per reading, with the character
            // repeated above both. The full-width exclamation mark gets an empty pinyin cell, and
            // column 7 stays empty because the line has six cells.
            var worksheet = ExportToWorksheet(viewModel, "ExportAlignedTextToExcel", viewModel.OutputText, format);

            Assert.Equal(new[] { "你", "好", "好", "！", "世", "界", "" }, Row(worksheet, characterRow, 7));
            Assert.Equal(new[] { "nǐ", "hǎo", "hào", "", "shì", "jiè", "" }, Row(worksheet, pinyinRow, 7));
            // Only the pinyin cells of a polyphone (columns 2 and 3) are expected to have the
            // yellow fill, given as ARGB FFFFFF00.
            Assert.Equal(new[] { false, true, true, false, false, false },
                Enumerable.Range(1, 6).Select(column => worksheet.Cells[pinyinRow, column].Style.Fill.BackgroundColor.Rgb == "FFFFFF00"));
            // Column 4 holds the punctuation, so the thin bottom border is checked on a cell that
            // has no pinyin.
            Assert.Equal(OfficeOpenXml.Style.ExcelBorderStyle.Thin, worksheet.Cells[characterRow, 4].Style.Border.Bottom.Style);
        }

        [Fact]
        public void WordRegularLayoutParagraphsAndLineBreaks()
        {
            var viewModel = Converted("你好\n世界\n\n中国");

            // Expected layout: consecutive lines share one paragraph, as two Text elements
            // separated by a single Break. The blank line becomes empty paragraph 1, 中国 becomes
            // paragraph 2, and a final empty paragraph 3 follows.
            var body = ExportToWord(path => viewModel.ExportRegularFormatToWord(path, viewModel.InputText));

            var paragraphs = body.Elements<Paragraph>().ToList();
            Assert.Equal(4, paragraphs.Count);
            Assert.Equal(new[] { "nǐ hǎo", "shì jiè" }, paragraphs[0].Descendants<Text>().Select(text => text.Text));
            Assert.Single(paragraphs[0].Descendants<Break>());
            Assert.Equal("zhōng guó", paragraphs[2].InnerText);
            Assert.Equal("", paragraphs[1].InnerText + paragraphs[3].InnerText);
        }

        [Fact]
        public void WordAlignedLayoutHighlightsPolyphones()
        {
            var viewModel = Converted("你好", format: "文字在下", polyphone: true);

            var body = ExportToWord(path => viewModel.ExportAlignedTextToWord(path, viewModel.InputText));

            var paragraphs = body.Elements<Paragraph>().ToList();
            Assert.Equal(2, paragraphs.Count);
            // In the characters-below layout the pinyin paragraph comes first. Only the runs
            // holding a polyphone's readings carry Highlight, so 你's run must not.
            Assert.Equal(new[] { "hǎo", "hào" }, paragraphs[0].Descendants<Run>()
                .Where(run => run.RunProperties!.Highlight != null).Select(run => run.InnerText));
            Assert.Equal("nǐ\thǎo\thào", paragraphs[0].InnerText);
            Assert.Equal("你\t好\t好", paragraphs[1].InnerText);
            // Every Text must have xml:space="preserve", because otherwise Word may drop the tabs
            // and spaces that align the columns.
            Assert.All(body.Descendants<Text>(), text => Assert.Equal(DocumentFormat.OpenXml.SpaceProcessingModeValues.Preserve, text.Space!.Value));
            // FontSize Val is in half-points, so pinyin runs are 10 pt and character runs are 14
            // pt.
            Assert.All(paragraphs[0].Descendants<Run>(), run => Assert.Equal("20", run.RunProperties!.FontSize!.Val!.Value));
            Assert.All(paragraphs[1].Descendants<Run>(), run => Assert.Equal("28", run.RunProperties!.FontSize!.Val!.Value));
        }

        [Fact]
        public void ExcelAlignedRowsStayPairedAfterLonePunctuation()
        {
            var viewModel = Converted("什么？！\n再见", format: "文字在下");

            // The lone exclamation mark after the question mark gets its own row pair: empty
            // pinyin in row 3 and the character in row 4. 再见 must still land in rows 5 (pinyin)
            // and 6 (characters), with 见's pair in column 2.
            var worksheet = ExportToWorksheet(viewModel, "ExportAlignedTextToExcel", viewModel.OutputText, "文字在下");

            Assert.Equal(new[] { "", "！", "zài", "再" }, new[] { 3, 4, 5, 6 }.Select(row => worksheet.Cells[row, 1].Text));
            Assert.Equal(new[] { "jiàn", "见" }, new[] { 5, 6 }.Select(row => worksheet.Cells[row, 2].Text));
        }

        [Fact]
        public void WordAlignedRowsStayPairedAfterLonePunctuation()
        {
            var viewModel = Converted("什么？！\n再见", format: "文字在下");

            var body = ExportToWord(path => viewModel.ExportAlignedTextToWord(path, viewModel.InputText));

            var paragraphs = body.Elements<Paragraph>().ToList();
            Assert.Equal(new[] { "", "！", "zài\tjiàn", "再\t见" }, paragraphs.Skip(2).Take(4).Select(paragraph => paragraph.InnerText));
            // Paragraphs 3 to 5 are the lone mark's character line, then 再见's pinyin and character
            // lines, so their first runs should be 28, 20 and 28 half-points. The pairing would
            // show as swapped sizes if it slipped by one.
            Assert.Equal(new[] { "28", "20", "28" }, new[] { 3, 4, 5 }.Select(index => paragraphs[index].Descendants<Run>().First().RunProperties!.FontSize!.Val!.Value));
        }

        [Theory]
        [InlineData("首字母", "文字在上", "中国\n你好", "中\t国|Z\tG|你\t好|N\tH")]
        [InlineData("声调数字", "文字在下", "中国", "zho1ng\tguo2|中\t国")]
        public void WordAlignedLayoutFollowsThePreviewMode(string mode, string format, string input, string expected)
        {
            // Each case writes Word from InputText and checks that the paragraphs match the
            // preview rows of OutputText, split on '|'. One case covers uppercase initials, the
            // other tone digits placed after the marked vowel.
            var viewModel = Converted(input, mode, format, "大写");

            var body = ExportToWord(path => viewModel.ExportAlignedTextToWord(path, viewModel.InputText));

            Assert.Equal(expected.Split('|'), body.Elements<Paragraph>().Select(paragraph => paragraph.InnerText));
            Assert.Equal(expected.Split('|'), viewModel.OutputText.Split(Environment.NewLine));
        }
    }
}
