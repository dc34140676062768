/*
 * Builds the FlowDocument that the preview binds to, turning each output line into a paragraph of
 * runs and each @@...## span into a bold run on a yellow background. A run of blank lines
 * collapses into one short spacer paragraph, and UpdateOutputText reruns the conversion that feeds
 * it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;

namespace ChinesePinyinConverter.ViewModels
{
    public partial class MainViewModel : INotifyPropertyChanged
    {
        #region 辅助方法

        /// <summary>
        /// Public entry that reruns the conversion with the current settings; setting OutputText
        /// there also refreshes the preview.
        /// </summary>
        public void UpdateOutputText()
        {
            ConvertText();
        }

        private FlowDocument GenerateFlowDocument(string text)
        {
            FlowDocument flowDocument = new FlowDocument();
            // A page width of 10000 device-independent units keeps long aligned lines from
            // wrapping, so tab-separated columns stay on one line.
            flowDocument.PageWidth = 10000;

            // All three newline forms are accepted. \r\n is listed first so that, at each
            // position, it matches before \r or \n and counts as a single break.
            string[] lines = text.Split(new[] { "\r\n", "\r", "\n" }, StringSplitOptions.None);
            bool isLastLineEmpty = false;
            // Only the first line is tested for a tab, and that result chooses the branch for
            // every line.
            bool isFormattedText = lines.Length > 0 && lines[0].Contains('\t');

            for (int i = 0; i < lines.Length; i++)
            {
                string line = lines[i];

                if (string.IsNullOrWhiteSpace(line))
                {
                    // Consecutive blank lines produce one spacer paragraph 10 units high; the flag
                    // is reset only by the next non-blank line.
                    if (!isLastLineEmpty)
                    {
                        Paragraph emptyParagraph = new Paragraph();
                        emptyParagraph.Margin = new Thickness(0);
                        emptyParagraph.LineHeight = 10;
                        emptyParagraph.Inlines.Add(new LineBreak());
                        flowDocument.Blocks.Add(emptyParagraph);
                        isLastLineEmpty = true;
                    }
                }
                else
                {
                    if (isFormattedText)
                    {
                        // 已经格式化的文本，直接显示
                        isLastLineEmpty = false;
                        List<Inline> newInlines = new List<Inline>();
                        bool isHighlighting = false;
                        int highlightStart = 0;

                        for (int j = 0; j < line.Length; j++)
                        {
                            // @@ starts a highlight and records where its text begins; characters
                            // inside it are not emitted until the closing ##.
                            if (line[j] == '@' && j + 1 < line.Length && line[j + 1] == '@')
                            {
                                isHighlighting = true;
                                highlightStart = j + 2; // 跳过@@
                                j++; // 跳过下一个@
                            }
                            else if (isHighlighting && line[j] == '#' && j + 1 < line.Length && line[j + 1] == '#')
                            {
                                isHighlighting = false;
                                // The highlighted text runs from after @@ to before ##: x@@ab##y
                                // gives the runs x, bold yellow ab, then y.
                                string highlightedText = line.Substring(highlightStart, j - highlightStart);
                                j++; // 跳过下一个#

                                Run highlightedRun = new Run(highlightedText);
                                highlightedRun.Background = Brushes.Yellow;
                                highlightedRun.FontWeight = FontWeights.Bold;
                                newInlines.Add(highlightedRun);
                            }
                            else if (!isHighlighting)
                            {
                                // Outside a highlight each character becomes its own run, tabs
                                // included.
                                newInlines.Add(new Run(line[j].ToString()));
                            }
                        }
                        // An unclosed @@ emits the rest of the line from the @@ itself as one
                        // plain run, so x@@ab gives the runs x and @@ab.
                        if (isHighlighting) newInlines.Add(new Run(line.Substring(highlightStart - 2)));

                        if (newInlines.Count > 0)
                        {
                            // Zero margin and a fixed line height of 20 keep the rows evenly and
                            // tightly spaced.
                            Paragraph paragraph = new Paragraph();
                            paragraph.Margin = new Thickness(0);
                            paragraph.LineHeight = 20;
                            foreach (Inline inline in newInlines)
                            {
                                paragraph.Inlines.Add(inline);
                            }
                            flowDocument.Blocks.Add(paragraph);
                        }
                    }
                    else
                    {
                        // 原有的处理逻辑，用于未格式化的文本
                        isLastLineEmpty = false;
                        List<Inline> newInlines = new List<Inline>();
                        bool isHighlighting = false;
                        int highlightStart = 0;

                        for (int j = 0; j < line.Length; j++)
                        {
                            if (line[j] == '@' && j + 1 < line.Length && line[j + 1] == '@')
                            {
                                isHighlighting = true;
                                highlightStart = j + 2; // 跳过@@
                                j++; // 跳过下一个@
                            }
                            else if (isHighlighting && line[j] == '#' && j + 1 < line.Length && line[j + 1] == '#')
                            {
                                isHighlighting = false;
                                string highlightedText = line.Substring(highlightStart, j - highlightStart);
                                j++; // 跳过下一个#

                                Run highlightedRun = new Run(highlightedText);
                                highlightedRun.Background = Brushes.Yellow;
                                highlightedRun.FontWeight = FontWeights.Bold;
                                newInlines.Add(highlightedRun);
                            }
                            else if (!isHighlighting)
                            {
                                newInlines.Add(new Run(line[j].ToString()));
                            }
                        }
                        if (isHighlighting) newInlines.Add(new Run(line.Substring(highlightStart - 2)));

                        if (newInlines.Count > 0)
                        {
                            Paragraph paragraph = new Paragraph();
                            paragraph.Margin = new Thickness(0);
                            paragraph.LineHeight = 20;
                            foreach (Inline inline in newInlines)
                            {
                                paragraph.Inlines.Add(inline);
                            }
                            flowDocument.Blocks.Add(paragraph);
                        }
                    }
                }
            }

            return flowDocument;
        }
        
        /// <summary>
        /// 判断字符是否为多音字
        /// </summary>
        private bool IsCharacterPolyphone(string character)
        {
            // 多音字的判断标准：包含多个拼音（通过逗号分隔）
            return character.Contains(",");
        }
        
        #endregion
    }
}
