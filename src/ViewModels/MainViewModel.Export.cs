/*
 * Writes the current output to an Excel workbook or a Word document at a path chosen in a save
 * dialog. Both exporters first check that InputText is not blank and then branch on the layout.
 * The two aligned layouts read OutputText as pinyin and character line pairs and turn @@...##
 * markers into yellow highlight. The other layouts strip the markers and write the lines plainly.
 * Excel cells are centred, bordered and sized per row, and Word lines become paragraphs whose runs
 * carry font, size and highlight. Exceptions are reported in a message box rather than rethrown.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Drawing;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using Microsoft.Win32;
using OfficeOpenXml;
using OfficeOpenXml.Style;
using FontSize = DocumentFormat.OpenXml.Wordprocessing.FontSize;

namespace ChinesePinyinConverter.ViewModels
{
    public partial class MainViewModel
    {
        #region 导出功能

        /// <summary>
        /// Every layout exports the current OutputText, which the preview shows. The workbook is
        /// built before the save dialog opens, so cancelling discards it.
        /// </summary>
        private void ExportToExcel()
        {
            // Only the blank check uses this trimmed input; the content written comes from
            // OutputText.
            string text = InputText.Trim();
            if (string.IsNullOrEmpty(text))
            {
                MessageBox.Show("请输入要转换的文字！", "提示", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }

            try
            {
                // The package stays in memory until GetAsByteArray, and the using block disposes
                // it whether or not a file is saved.
                using (ExcelPackage package = new ExcelPackage())
                {
                    // 创建Excel工作表
                    ExcelWorksheet worksheet = package.Workbook.Worksheets.Add("拼音导出");
                    
                    // 设置整个工作表的默认字体
                    worksheet.Cells.Style.Font.Name = "微软雅黑";
                    // Sizes are in points; the aligned writer overrides this per cell with 16 for
                    // characters and 10 for pinyin.
                    worksheet.Cells.Style.Font.Size = 12;
                    
                    // 检查是否是对齐格式
                    if (SelectedOutputFormat == "文字在下" || SelectedOutputFormat == "文字在上")
                    {
                        // 对于对齐格式，使用更精确的单元格格式化
                        ExportAlignedTextToExcel(worksheet, OutputText, SelectedOutputFormat);
                    }
                    else
                    {
                        // 使用标准格式化
                        ExportRegularFormatToExcel(worksheet, text);
                    }

                    // 保存Excel文件
                    SaveFileDialog saveFileDialog = new SaveFileDialog
                    {
                        Filter = "Excel文件 (*.xlsx)|*.xlsx",
                        DefaultExt = "xlsx",
                        FileName = $"拼音导出_{DateTime.Now:yyyyMMddHHmmss}"
                    };

                    // ShowDialog returns a nullable bool, and only an explicit true writes the
                    // file; cancelling or closing the dialog yields false or null.
                    if (saveFileDialog.ShowDialog() == true)
                    {
                        // WriteAllBytes replaces any existing file at the chosen path.
                        File.WriteAllBytes(saveFileDialog.FileName, package.GetAsByteArray());
                        MessageBox.Show("Excel导出成功！", "提示", MessageBoxButton.OK, MessageBoxImage.Information);
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors from building the sheet, serialising the package and writing the file all
                // surface as this one message.
                MessageBox.Show($"导出失败：{ex.Message}", "错误", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
        
        /// <summary>
        /// 将常规格式拼音文本导出到Excel
        /// </summary>
        private void ExportRegularFormatToExcel(ExcelWorksheet worksheet, string text)
        {
            // 获取输出结果并去除高亮标记
            string[] lines = OutputText.Replace("@@", "").Replace("##", "").Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
            
            // 写入Excel - 每行一个单元格，顺序排列
            int cellRow = 1;
            // Markers are removed before the split, so @@háng,xíng## is written as háng,xíng.
            // RemoveEmptyEntries drops blank lines, so the rows are packed with no gaps.
            for (int i = 0; i < lines.Length; i++)
            {
                // Each line goes to column A of the next row, starting at row 1, because EPPlus
                // cell indices are 1-based.
                worksheet.Cells[cellRow, 1].Value = lines[i];
                cellRow++;
            }

            // 自动调整列宽
            worksheet.Cells.AutoFitColumns();
        }
        
        /// <summary>
        /// 将对齐文本格式（文字在上/下）导出到Excel，支持拼音分音节着色
        /// </summary>
        private void ExportAlignedTextToExcel(ExcelWorksheet worksheet, string formattedText, string outputFormat)
        {
            // 将格式化后的文本分割为行
            // Empty lines are kept, such as the pinyin row of a piece made only of punctuation, so
            // every row stays in its pair.
            string[] lines = formattedText.Split(new[] { Environment.NewLine }, StringSplitOptions.None);
            
            // 起始行
            int startRow = 1;
            
            // 控制列宽
            int columnWidth = 12;
            
            // 针对"文字在下"和"文字在上"格式特殊处理
            for (int i = 0; i < lines.Length; i += 2)
            {
                // 确保有足够的行来组成一对拼音和表意字符
                if (i + 1 >= lines.Length)
                    break;
                
                // 根据格式确定哪一行是拼音，哪一行是表意文字
                string pinyinLine, charLine;
                // Lines come in pairs, and a trailing unpaired line is skipped.
                if (outputFormat == "文字在上")
                {
                    // The sheet keeps the text's order: in 文字在上 the character row is the upper
                    // one, and in 文字在下 the pinyin row is.
                    pinyinLine = lines[i + 1]; // 拼音行
                    charLine = lines[i];  // 表意文字行
                }
                else // "文字在下"
                {
                    pinyinLine = lines[i];     // 拼音行
                    charLine = lines[i + 1]; // 表意文字行
                }
                
                // 将当前对处理为一组，列应保持对齐
                string[] pinyinCells = pinyinLine.Split(new[] { '\t' }, StringSplitOptions.None);
                // Cells are tab-separated, and both rows are built cell for cell. Empty cells, such
                // as the pinyin of punctuation, are kept so each pinyin stays under its character.
                string[] charCells = charLine.Split(new[] { '\t' }, StringSplitOptions.None);
                
                // 确保列数匹配
                int columns = Math.Min(pinyinCells.Length, charCells.Length);
                
                // 创建横向相邻的列，而不是合并的行
                for (int j = 0; j < columns; j++)
                {
                    // Cell j of the pair goes to Excel column j + 1, and columns beyond the
                    // shorter of the two rows are not written.
                    int cellColumn = j + 1;
                    
                    // 提取字符，并处理可能的高亮标记
                    string pinyin = pinyinCells[j];
                    // A cell counts as highlighted only when the markers wrap the whole cell;
                    // markers elsewhere in a cell stay as literal text.
                    bool hasHighlight = pinyin.StartsWith("@@") && pinyin.EndsWith("##");
                    
                    if (hasHighlight)
                    {
                        // Removes two characters at each end: @@háng,xíng## has 13 characters, and
                        // Substring(2, 9) leaves háng,xíng.
                        pinyin = pinyin.Substring(2, pinyin.Length - 4);
                    }
                    
                    // 确保行高和列宽设置合理
                    if (outputFormat == "文字在上")
                    {
                        // Heights are in points: 16 for the character row and 12 for the pinyin
                        // row, matching the font sizes set below.
                        worksheet.Row(startRow).Height = 16;      // 汉字行较大
                        worksheet.Row(startRow + 1).Height = 12;  // 拼音行较小
                        // Width 12 is applied to every column any pair reaches, so the longest
                        // pair decides how many columns are sized.
                        worksheet.Column(cellColumn).Width = columnWidth; // 设置列宽
                        
                        // 添加文字在上的格式 - 源格式
                        var topCell = worksheet.Cells[startRow, cellColumn];
                        topCell.Value = charCells[j]; // 表意文字在上方
                        topCell.Style.VerticalAlignment = ExcelVerticalAlignment.Center;
                        topCell.Style.HorizontalAlignment = ExcelHorizontalAlignment.Center; // 始终保持居中
                        topCell.Style.Font.Size = 16; 
                        
                        var bottomCell = worksheet.Cells[startRow + 1, cellColumn];
                        bottomCell.Value = pinyin; // 拼音在下方
                        bottomCell.Style.VerticalAlignment = ExcelVerticalAlignment.Center;
                        bottomCell.Style.HorizontalAlignment = ExcelHorizontalAlignment.Center; // 始终保持居中
                        bottomCell.Style.Font.Size = 10; 
                        
                        // 如果有高亮标记，则需要高亮对应的拼音
                        if (hasHighlight)
                        {
                            bottomCell.Style.Fill.PatternType = ExcelFillStyle.Solid;
                            // Only the pinyin cell is filled yellow, and in this layout it is the
                            // lower cell.
                            bottomCell.Style.Fill.BackgroundColor.SetColor(System.Drawing.Color.Yellow);
                        }
                        
                        // 添加单元格边框
                        AddCellBorders(topCell);
                        // Both cells of the column get thin black borders, so each pair reads as a
                        // two-row grid.
                        AddCellBorders(bottomCell);
                    }
                    else // "文字在下"
                    {
                        worksheet.Row(startRow).Height = 12;      // 拼音行较小
                        worksheet.Row(startRow + 1).Height = 16;  // 汉字行较大
                        worksheet.Column(cellColumn).Width = columnWidth; // 设置列宽
                        
                        // 添加文字在下的格式 - 源格式
                        var topCell = worksheet.Cells[startRow, cellColumn];
                        topCell.Value = pinyin; // 拼音在上方
                        topCell.Style.VerticalAlignment = ExcelVerticalAlignment.Center;
                        topCell.Style.HorizontalAlignment = ExcelHorizontalAlignment.Center; // 始终保持居中
                        topCell.Style.Font.Size = 10; 
                        
                        // 如果有高亮标记，则需要高亮对应的拼音
                        if (hasHighlight)
                        {
                            topCell.Style.Fill.PatternType = ExcelFillStyle.Solid;
                            // In this layout the highlighted pinyin cell is the upper one.
                            topCell.Style.Fill.BackgroundColor.SetColor(System.Drawing.Color.Yellow);
                        }
                        
                        var bottomCell = worksheet.Cells[startRow + 1, cellColumn];
                        bottomCell.Value = charCells[j]; // 表意文字在下方
                        bottomCell.Style.VerticalAlignment = ExcelVerticalAlignment.Center;
                        bottomCell.Style.HorizontalAlignment = ExcelHorizontalAlignment.Center; // 始终保持居中
                        bottomCell.Style.Font.Size = 16; 
                        
                        // 添加单元格边框
                        AddCellBorders(topCell);
                        AddCellBorders(bottomCell);
                    }
                }
                
                // 更新行计数器
                startRow += 2;
            }
        }
        
        /// <summary>
        /// 给单元格添加边框
        /// </summary>
        private void AddCellBorders(ExcelRange cell)
        {
            // 添加边框
            cell.Style.Border.Top.Style = ExcelBorderStyle.Thin;
            cell.Style.Border.Bottom.Style = ExcelBorderStyle.Thin;
            cell.Style.Border.Left.Style = ExcelBorderStyle.Thin;
            cell.Style.Border.Right.Style = ExcelBorderStyle.Thin;
            
            // 设置边框颜色
            cell.Style.Border.Top.Color.SetColor(System.Drawing.Color.Black);
            cell.Style.Border.Bottom.Color.SetColor(System.Drawing.Color.Black);
            cell.Style.Border.Left.Color.SetColor(System.Drawing.Color.Black);
            cell.Style.Border.Right.Color.SetColor(System.Drawing.Color.Black);
        }

        /// <summary>
        /// 导出为Word文档
        /// </summary>
        private void ExportToWord()
        {
            // Same blank-input check as the Excel export; the document content itself comes from
            // OutputText.
            string text = InputText.Trim();
            if (string.IsNullOrEmpty(text))
            {
                MessageBox.Show("请输入要转换的文字！", "提示", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }

            try
            {
                SaveFileDialog saveFileDialog = new SaveFileDialog
                {
                    Filter = "Word文件 (*.docx)|*.docx",
                    DefaultExt = "docx",
                    FileName = $"拼音导出_{DateTime.Now:yyyyMMddHHmmss}"
                };

                // Unlike the Excel export, the dialog opens first, and the chosen writer then
                // creates the file directly at that path.
                if (saveFileDialog.ShowDialog() == true)
                {
                    // 确定导出格式
                    if (SelectedOutputFormat == "文字在下" || SelectedOutputFormat == "文字在上")
                    {
                        // 对于对齐格式，使用更精确的单元格格式化
                        ExportAlignedTextToWord(saveFileDialog.FileName, text);
                    }
                    else
                    {
                        // 使用标准格式化
                        ExportRegularFormatToWord(saveFileDialog.FileName, text);
                    }

                    // Reached only after the writer's using block has saved and closed the
                    // document; an exception before that shows the error message instead.
                    MessageBox.Show("Word导出成功！", "提示", MessageBoxButton.OK, MessageBoxImage.Information);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show($"导出失败：{ex.Message}", "错误", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// 常规格式拼音文本导出到Word
        /// </summary>
        public void ExportRegularFormatToWord(string filePath, string text)
        {
            // 获取预览文本并去除高亮标记
            string outputText = OutputText;
            // Markers are dropped, so polyphone readings appear in Word without highlight.
            outputText = outputText.Replace("@@", "").Replace("##", "");

            // Create opens the path for writing and replaces any existing file; disposing the
            // document at the end of the using block writes the package to disk.
            using (WordprocessingDocument doc = WordprocessingDocument.Create(filePath, WordprocessingDocumentType.Document))
            {
                // 添加主文档部分
                MainDocumentPart mainPart = doc.AddMainDocumentPart();
                mainPart.Document = new Document();
                
                // 创建Body
                Body body = mainPart.Document.AppendChild(new Body());
                
                // 添加拼音段落
                string[] paragraphs = outputText.Split(new[] { Environment.NewLine + Environment.NewLine }, StringSplitOptions.None);
                
                // The text is split on blank lines into blocks: a\r\nb\r\n\r\nc gives the blocks
                // a\r\nb and c. Each block, blank or not, is followed by an empty paragraph, so
                // this example yields one paragraph with a and b, an empty one, one with c, and
                // another empty one.
                foreach (string paragraph in paragraphs)
                {
                    if (!string.IsNullOrWhiteSpace(paragraph))
                    {
                        var p = body.AppendChild(new DocumentFormat.OpenXml.Wordprocessing.Paragraph());
                        // ParagraphProperties is prepended because pPr must be the paragraph's
                        // first child.
                        p.PrependChild(new ParagraphProperties()).AppendChild(new Justification() { Val = JustificationValues.Left });
                        
                        // 对于每个段落中的行，添加Run并确保正确换行
                        var run = p.AppendChild(new Run());
                        
                        // 将段落分行处理，确保正确显示换行
                        string[] lines = paragraph.Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
                        
                        // All lines of a block share one run separated by Break elements, so a
                        // block stays a single paragraph with line breaks; empty lines inside it
                        // were already dropped by the split.
                        for (int i = 0; i < lines.Length; i++)
                        {
                            // 添加当前行文本
                            run.AppendChild(new DocumentFormat.OpenXml.Wordprocessing.Text(lines[i]) { Space = SpaceProcessingModeValues.Preserve });
                            
                            // 如果不是最后一行，添加换行符
                            if (i < lines.Length - 1)
                            {
                                run.AppendChild(new DocumentFormat.OpenXml.Wordprocessing.Break());
                            }
                        }
                    }
                    
                    // 添加空行分隔段落
                    body.AppendChild(new DocumentFormat.OpenXml.Wordprocessing.Paragraph());
                }
                
                // 保存文档
                mainPart.Document.Save();
            }
        }

        /// <summary>
        /// 对齐格式拼音文本导出到Word（文字在上/下）
        /// </summary>
        public void ExportAlignedTextToWord(string filePath, string originalText)
        {
            // Exports the aligned OutputText that the preview shows, with one paragraph per line.
            using (WordprocessingDocument doc = WordprocessingDocument.Create(filePath, WordprocessingDocumentType.Document))
            {
                // 添加主文档部分
                MainDocumentPart mainPart = doc.AddMainDocumentPart();
                // Document and Body exist and are saved once before any content is added; the
                // final Save below writes the filled body.
                mainPart.Document = new Document();
                
                // 创建Body
                Body body = mainPart.Document.AppendChild(new Body());

                // 强制保存文档，确保初始化
                mainPart.Document.Save();
                
                // 确定当前状态下的拼音类型
                bool isTextAbove = SelectedOutputFormat == "文字在上";

                // 将格式化后的文本分割为行
                string[] lines = OutputText.Split(new[] { Environment.NewLine }, StringSplitOptions.None);
                
                // 直接创建段落并添加文本内容
                for (int lineIdx = 0; lineIdx < lines.Length; lineIdx++)
                {
                    // Each OutputText line maps to exactly one paragraph, blank lines included, so
                    // the document keeps the preview's line structure.
                    string line = lines[lineIdx];
                    
                    // 空行添加空段落
                    if (string.IsNullOrWhiteSpace(line))
                    {
                        // Empty lines are kept by the split, such as the pinyin row of a piece made
                        // only of punctuation, so the row parity below holds.
                        body.AppendChild(new DocumentFormat.OpenXml.Wordprocessing.Paragraph());
                        continue;
                    }
                    
                    // 创建新段落
                    var paragraph = body.AppendChild(new DocumentFormat.OpenXml.Wordprocessing.Paragraph());
                    paragraph.PrependChild(new ParagraphProperties()).AppendChild(new Justification() { Val = JustificationValues.Left });
                    
                    // 确定这一行是拼音行还是表意文字行
                    // 文字在上模式：偶数行是表意文字，奇数行是拼音
                    // 文字在下模式：偶数行是拼音，奇数行是表意文字
                    bool isPinyinLine = lineIdx % 2 == 0;
                    // Parity is counted over all lines, empty ones included, and the layout yields
                    // exactly two lines per block. In 文字在上, index 0 is the character line.
                    if (isTextAbove) isPinyinLine = !isPinyinLine;
                    
                    // 处理当前行中的高亮标记
                    ProcessHighlightMarkersInLine(paragraph, line, isPinyinLine);
                }
                
                //保存文档
                mainPart.Document.Save();
            }
        }

        /// <summary>
        /// 为Word文档中的单元格添加边框（未实现）
        /// </summary>
        private void AddWordCellBorders(TableCellProperties properties)
        {
        }

        /// <summary>
        /// 处理单行文本中的高亮标记 (@@...##)
        /// </summary>
        private void ProcessHighlightMarkersInLine(DocumentFormat.OpenXml.Wordprocessing.Paragraph paragraph, string line, bool isPinyinLine)
        {
            // Walks the line left to right, alternating plain and highlighted runs. Example:
            // ab@@x,y##c yields ab plain, x,y highlighted and c plain, with currentPos jumping
            // past each ##.
            int currentPos = 0;
            
            // A line that ends right after ## leaves the loop without adding an empty trailing
            // run.
            while (currentPos < line.Length)
            {
                int highlightStart = line.IndexOf("@@", currentPos);
                if (highlightStart == -1)
                {
                    // 处理剩余文本
                    AddTextRun(paragraph, line.Substring(currentPos), isPinyinLine, false);
                    break;
                }
                
                // 添加普通文本
                if (highlightStart > currentPos)
                {
                    AddTextRun(paragraph, line.Substring(currentPos, highlightStart - currentPos), isPinyinLine, false);
                }
                
                // 处理高亮文本
                int highlightEnd = line.IndexOf("##", highlightStart + 2);
                // An @@ with no later ## is written as plain text from the @@ onward, markers
                // included.
                if (highlightEnd == -1)
                {
                    // 没有找到结束标记，将剩余文本作为普通文本处理
                    AddTextRun(paragraph, line.Substring(highlightStart), isPinyinLine, false);
                    break;
                }
                
                // 提取需要高亮的文本并添加
                int highlightLength = highlightEnd - (highlightStart + 2);
                // The length excludes both markers, so @@## produces an empty highlighted run.
                string highlightedText = line.Substring(highlightStart + 2, highlightLength);
                AddTextRun(paragraph, highlightedText, isPinyinLine, true);
                
                // 更新当前位置到高亮标记后
                currentPos = highlightEnd + 2;
            }
        }

        /// <summary>
        /// 添加文本Run到段落，支持高亮
        /// </summary>
        private void AddTextRun(DocumentFormat.OpenXml.Wordprocessing.Paragraph paragraph, string text, bool isPinyinLine, bool isHighlighted)
        {
            // 创建Run并设置文本
            var run = paragraph.AppendChild(new Run());
            // Text is appended first and RunProperties prepended afterwards, because rPr must be
            // the run's first child. FontSize values are half-points: 20 is 10 pt for pinyin and
            // 28 is 14 pt for characters. Whitespace is preserved, so the tabs at the edges of a
            // run split by a highlight keep the columns aligned.
            run.AppendChild(new DocumentFormat.OpenXml.Wordprocessing.Text(text) { Space = SpaceProcessingModeValues.Preserve });
            
            // 设置字体属性
            var runProperties = run.PrependChild(new RunProperties());
            
            // 设置不同行的字体大小
            if (isPinyinLine)
            {
                // 拼音行使用小号字体
                runProperties.AppendChild(new FontSize() { Val = "20" });
            }
            else
            {
                // 表意文字行使用大号字体
                runProperties.AppendChild(new FontSize() { Val = "28" });
            }
            
            // 设置字体名称
            // rFonts comes before sz in the schema's order of run properties, so it is prepended.
            runProperties.PrependChild(new RunFonts() 
            { 
                Ascii = "微软雅黑",
                EastAsia = "微软雅黑" 
            });
            
            // 如果是高亮文本，应用高亮效果
            if (isHighlighted)
            {
                // highlight follows sz in the schema order of run properties, so appending it
                // keeps the order valid.
                runProperties.AppendChild(new DocumentFormat.OpenXml.Wordprocessing.Highlight() 
                { 
                    Val = HighlightColorValues.Yellow 
                });
            }
        }
        #endregion
    }
}
