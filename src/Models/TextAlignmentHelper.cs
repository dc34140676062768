/*
 * Lays out text and its per-character readings as plain text: either two tab-separated rows, or
 * bordered grids with one cell per character. Both layouts get each character's reading from a
 * delegate passed in by the caller. That reading may be a comma-joined, @@...## marked list for a
 * multi-reading character. FormatAlignedText first cuts each line after sentence punctuation and
 * gives each reading of a character its own column. FormatAsGrid centres each reading and
 * character in fixed-width cells through CenterText. Padding strings come from a shared static
 * cache guarded by a lock, which ClearCache empties. GenerateSpacedPinyin pads a reading to an
 * estimated width of its characters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace ChinesePinyinConverter.Models
{
    /// <summary>
    /// 文本对齐帮助类
    /// </summary>
    public static class TextAlignmentHelper
    {
        /// <summary>
        /// 将文本居中对齐
        /// </summary>
        /// <param name="text">要居中的文本</param>
        /// <param name="width">总宽度</param>
        /// <returns>居中后的文本</returns>
        public static string CenterText(string text, int width)
        {
            // 预处理：处理空值情况
            if (string.IsNullOrEmpty(text))
                return GetCachedSpaces(width); // 完全空白，返回等宽空格
            
            // 优化：如果宽度小于等于0，直接返回原文本
            if (width <= 0)
                return text;

            // 优化：如果文本长度已经超过宽度，直接返回截取的文本
            if (text.Length >= width)
                return text.Substring(0, width);

            // Width is counted in UTF-16 chars, and the odd space goes to the right. "ab" in width
            // 7 leaves 5 spaces, 2 on the left and 3 on the right: "  ab   ". Text at least as
            // long as the width is cut to the width. Null or empty text yields width spaces, or an
            // empty string when width is zero or less.
            int spaces = width - text.Length;

            // 精确计算左右空格，确保总宽度完全一致
            // 允许左边多一格，右边少一格（或反过来）
            int leftSpaces = spaces / 2;
            int rightSpaces = spaces - leftSpaces; // 剩余的空格放在右边

            // 确保文本前后都有等比例的空格，使用缓存的空格字符串提高性能
            return GetCachedSpaces(leftSpaces) + text + GetCachedSpaces(rightSpaces);
        }

        /// <summary>
        /// 移除拼音中的高亮标记
        /// </summary>
        /// <param name="pinyin">可能包含高亮标记的拼音</param>
        /// <returns>去除标记后的拼音</returns>
        private static string RemoveHighlightMarkers(string pinyin)
        {
            if (string.IsNullOrEmpty(pinyin))
                return pinyin;

            // 移除自定义的高亮标记 @@...##
            return pinyin.Replace("@@", "").Replace("##", "");
        }

        // 空格字符串缓存字典，用于提高重复生成空格的性能
        private static readonly Dictionary<int, string> _spaceCache = new Dictionary<int, string>();
        
        /// <summary>
        /// 获取指定长度的空格字符串（带缓存）
        /// </summary>
        /// <param name="count">空格数量</param>
        /// <returns>指定长度的空格字符串</returns>
        public static string GetCachedSpaces(int count)
        {
            // Counts of zero or less return the empty string without touching the cache. Every
            // other count is built once and kept until ClearCache, so the cache grows by one entry
            // per distinct width requested.
            if (count <= 0)
                return string.Empty;
            
            // 线程安全的缓存访问
            lock (_spaceCache)
            {
                // The lookup and the insert happen under one lock, since a Dictionary is not safe
                // for concurrent writes from several threads.
                if (!_spaceCache.TryGetValue(count, out var cached))
                {
                    cached = new string(' ', count);
                    _spaceCache[count] = cached;
                }
                return cached;
            }
        }
        
        /// <summary>
        /// 格式化文本为对齐的格式
        /// </summary>
        /// <param name="text">要格式化的文本</param>
        /// <param name="pinyinGetter">获取拼音的委托</param>
        /// <param name="isTextAbove">文本是否在上方</param>
        /// <returns>对齐格式的文本</returns>
        public static string FormatAlignedText(string text, Func<char, string> pinyinGetter, bool isTextAbove = false)
        {
            // 预处理：处理空值
            text = text ?? string.Empty;
            // A null delegate is replaced by one returning the empty string, so every reading row
            // comes out blank instead of the call failing.
            pinyinGetter = pinyinGetter ?? (c => string.Empty);

            if (string.IsNullOrEmpty(text))
                return string.Empty;

            // Splitting on \r and \n separately with RemoveEmptyEntries treats \r\n as one break
            // and drops blank lines, so they leave no trace in the output.
            var lines = text.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
            var alignedLines = new StringBuilder();

            foreach (var line in lines)
            {
                if (string.IsNullOrEmpty(line))
                {
                    alignedLines.AppendLine(); // 空行空格处理
                    continue;
                }

                // 检查是否需要分割长行
                var subLines = SplitLongLineByPunctuation(line);
                // Each segment from SplitLongLineByPunctuation becomes its own pair of rows. Empty
                // segments, such as trailing spaces trimmed away, are skipped.
                foreach (var subLine in subLines)
                {
                    if (string.IsNullOrEmpty(subLine)) continue;

                    var chars = new List<string>();
                    var pinyins = new List<string>();

                    foreach (var ch in subLine)
                    {
                        // 使用传入的函数获取拼音
                        var pinyin = pinyinGetter(ch) ?? string.Empty;

                        // 处理无拼音情况
                        var cleanChar = ch.ToString();

                        // 检测多音字高亮标记
                        bool isHighlighted = pinyin.StartsWith("@@") && pinyin.EndsWith("##");
                        // A reading wrapped as @@...## is unwrapped here: "@@a,b##" gives "a,b"
                        // with isHighlighted set. Both ends must match, so a reading that only
                        // starts with @@ is kept whole.
                        var cleanPinyin = isHighlighted ? pinyin.Substring(2, pinyin.Length - 4) : pinyin;

                        // char.IsPunctuation misses ASCII symbols such as $, +, <, =, >, ^, `, |
                        // and ~, which Unicode classes as symbols, so the literal lists add them.
                        // Punctuation columns always get an empty reading.
                        bool isPunctuation = char.IsPunctuation(ch) || 
                                          ",./;'[]-=`<>?:\"{}|~!@#$%^&*()_+".Contains(ch) ||
                                          "，。；：‘’“”【】（）《》？！—…～·".Contains(ch);

                        // 添加拼音和对应字符的对齐项
                        if (cleanPinyin.Contains(","))
                        {
                            // Each comma-separated reading gets its own column, with the character
                            // repeated, and the two lists always grow together so both rows have
                            // the same number of items. "@@a,b##" for X gives the characters X, X
                            // and the readings @@a##, @@b##, with the markers put back on every
                            // split reading.
                            var subPinyins = cleanPinyin.Split(',');
                            foreach (var subPinyin in subPinyins)
                            {
                                string pinyinWithMark = isPunctuation ? "" :
                                    isHighlighted ? $"@@{subPinyin}##" : subPinyin;
                                chars.Add(cleanChar);
                                pinyins.Add(pinyinWithMark);
                            }
                        }
                        else
                        {
                            string pinyinWithMark = isPunctuation ? "" :
                                isHighlighted ? $"@@{cleanPinyin}##" : cleanPinyin;
                            chars.Add(cleanChar);
                            pinyins.Add(pinyinWithMark);
                        }
                    }



                    // 使用Tab分隔符提高上下对应性，Excel优先支持Tab分隔符
                    var charLine = string.Join("\t", chars); // Tab分隔确保对应性
                    var pinyinLine = string.Join("\t", pinyins); // Tab分隔确保对应性

                    // 根据方式决定显示顺序
                    if (isTextAbove)
                    {
                        // 文本在上
                        alignedLines.AppendLine(charLine);
                        alignedLines.AppendLine(pinyinLine);
                    }
                    else
                    {
                        // 拼音在上（默认）
                        alignedLines.AppendLine(pinyinLine);
                        alignedLines.AppendLine(charLine);
                    }
                }
            }

            // 移除最后一行的换行符（如果存在）
            if (alignedLines.Length > 0)
            {
                // AppendLine always adds Environment.NewLine, so cutting that many chars removes
                // exactly the final break. The length check keeps an all-skipped result, such as a
                // line of spaces only, from going negative.
                alignedLines.Length -= Environment.NewLine.Length;
            }

            return alignedLines.ToString();
        }
        
        /// <summary>
        /// 按标点符号分割长行
        /// </summary>
        /// <param name="line">要分割的行</param>
        /// <returns>分割后的子行</returns>
        private static List<string> SplitLongLineByPunctuation(string line)
        {
            // Splits after every listed separator, whatever the line's length. The char is
            // appended before the test, so each separator stays at the end of its segment, and
            // every piece is trimmed. "你好，世界。" gives "你好，" and "世界。". A remainder of only spaces
            // becomes an empty entry, which the caller skips.
            var result = new List<string>();
            if (string.IsNullOrEmpty(line))
                return result;

            // 分割符（中文、英文标点）
            var longSeparators = new[] { '，', '；', '。', '？', ',', ';', '.', '?' };
            var currentSegment = new StringBuilder();
            
            for (int i = 0; i < line.Length; i++)
            {
                char ch = line[i];
                currentSegment.Append(ch);
                
                // 检查是否遇到分割符
                if (Array.Exists(longSeparators, p => p == ch))
                {
                    // 添加当前片段并重置
                    result.Add(currentSegment.ToString().Trim());
                    currentSegment.Clear();
                }
            }
            
            // 添加最后一个片段（如果有）
            if (currentSegment.Length > 0)
            {
                result.Add(currentSegment.ToString().Trim());
            }
            
            return result;
        }

        /// <summary>
        /// 将文本格式化为网格形式
        /// </summary>
        /// <param name="text">要格式化的文本</param>
        /// <param name="pinyinGetter">获取拼音的委托</param>
        /// <param name="gridSize">网格大小</param>
        /// <param name="isTextAbove">文本是否在上方</param>
        /// <returns>网格形式的文本</returns>
        public static string FormatAsGrid(string text, Func<char, string> pinyinGetter, int gridSize, bool isTextAbove = false)
        {
            // 预处理：处理空值
            text = text ?? string.Empty;
            pinyinGetter = pinyinGetter ?? (c => string.Empty);

            if (string.IsNullOrEmpty(text))
                return string.Empty;

            // 确保网格尺寸有效
            if (gridSize <= 0)
                gridSize = 12; // 默认值
            // Sizes of zero or below fall back to 12, and sizes 1–5 are raised to 6, so a cell
            // always has at least 4 content columns.
            if (gridSize < 6)
                gridSize = 6; // 最小值
            
            char HORIZONTAL = '-';
            char VERTICAL = '|';
            char CORNER = '+';
            
            // Blank lines are dropped as in FormatAlignedText, so each remaining line becomes one
            // grid block.
            var lines = text.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
            var gridText = new StringBuilder();

            foreach (var line in lines)
            {
                if (string.IsNullOrEmpty(line))
                {
                    gridText.AppendLine(); // 空行空格处理
                    continue;
                }

                int totalLength = line.Length;
                // With the default size of 12 each cell is 10 columns wide. A line of n chars
                // gives borders made of "+" followed by n repeats of ten '-' and a '+'.
                int contentLength = gridSize - 2; // 单元格内容宽度

                // 上边框
                var topBorder = new StringBuilder();
                topBorder.Append(CORNER);
                
                // 每个字符一个单元格
                for (int i = 0; i < totalLength; i++)
                {
                    topBorder.Append(new string(HORIZONTAL, contentLength));
                    topBorder.Append(CORNER);
                }

                // 第一内容行
                var firstRow = new StringBuilder();
                firstRow.Append(VERTICAL);

                // 第二内容行
                var secondRow = new StringBuilder();
                secondRow.Append(VERTICAL);

                foreach (var ch in line)
                {
                    // Readings are not unwrapped here, so @@, ## and commas count toward the
                    // width. With 10 columns, "@@zhong,chong##" (15 chars) is cut by CenterText to
                    // "@@zhong,ch".
                    var pinyin = pinyinGetter(ch) ?? string.Empty;
                    var pinyinCell = CenterText(pinyin, contentLength);
                    var charCell = CenterText(ch.ToString(), contentLength);
                    
                    // 显示顺序由方式决定
                    string firstCell = isTextAbove ? charCell : pinyinCell;
                    string secondCell = isTextAbove ? pinyinCell : charCell;
                    
                    // 组合行内容，明确添加分隔符
                    firstRow.Append(firstCell);
                    firstRow.Append(VERTICAL);
                    
                    secondRow.Append(secondCell);
                    secondRow.Append(VERTICAL);
                }

                // 中间边框
                var middleBorder = new StringBuilder();
                middleBorder.Append(CORNER);
                for (int i = 0; i < totalLength; i++)
                {
                    middleBorder.Append(new string(HORIZONTAL, contentLength));
                    middleBorder.Append(CORNER);
                }
                
                // 额外添加一个下边框，确保每个网格单元格都有完整边框
                var extraBorder = new StringBuilder();
                extraBorder.Append(CORNER);
                for (int i = 0; i < totalLength; i++)
                {
                    extraBorder.Append(new string(HORIZONTAL, contentLength));
                    extraBorder.Append(CORNER);
                }

                // Each line yields five rows: border, first content row, border, second content
                // row, border. The three border strings are identical, and consecutive blocks put
                // two border rows next to each other.
                gridText.AppendLine(topBorder.ToString());
                gridText.AppendLine(firstRow.ToString());
                gridText.AppendLine(middleBorder.ToString());
                gridText.AppendLine(secondRow.ToString());
                gridText.AppendLine(extraBorder.ToString());
            }

            // 移除最后一行的换行符（如果存在）
            if (gridText.Length > 0)
            {
                // Removes the final NewLine added by AppendLine, as in FormatAlignedText.
                gridText.Length -= Environment.NewLine.Length;
            }

            return gridText.ToString();
        }

        /// <summary>
        /// 清理空格字符串缓存，释放内存
        /// </summary>
        public static void ClearCache()
        {
            // Takes the same lock as GetCachedSpaces, so clearing cannot interleave with a lookup
            // or insert.
            lock (_spaceCache)
            {
                _spaceCache.Clear();
            }
        }

        /// <summary>
        /// 生成带拉伸效果的空格字符串，用于在有声调的拼音后添加等效于汉字宽度的空格
        /// </summary>
        /// <param name="pinyin">当前拼音（可能包含声调）</param>
        /// <param name="hanzi">完整汉字词组</param>
        /// <param name="widthRatio">汉字与拼音的宽度比例，默认为2.5（汉字通常比拼音宽）</param>
        /// <returns>调整后的拼音（包含额外空格）</returns>
        public static string GenerateSpacedPinyin(string pinyin, string hanzi, double widthRatio = 2.5)
        {
            // 预处理：处理空值
            if (string.IsNullOrEmpty(pinyin) || string.IsNullOrEmpty(hanzi))
                return pinyin ?? string.Empty;

            // 计算汉字的宽度（单位：字符位）
            double hanziWidth = hanzi.Length * widthRatio;
            
            // 计算拼音的基础宽度（字符数）
            double basePinyinWidth = 0;
            // Null or empty input returns pinyin, or the empty string for null. Each char counts
            // 1, each char listed by IsAccentMark counts 0.2 more, and the gap up to hanzi.Length
            // × widthRatio is rounded up. With the default 2.5, "a" over one character gives 2.5 −
            // 1 = 1.5, rounded up to 2 spaces. "hǎo" gives 2.5 − 3.2, below zero, so no spaces are
            // added.
            foreach (var c in pinyin)
            {
                basePinyinWidth += 1.0; // 每个字符基础宽度
                // 声调符号额外增加较小宽度
                if (IsAccentMark(c))
                    basePinyinWidth += 0.2;
            }
            
            // 计算需要添加的空格数量
            int spaceCount = Math.Max(0, (int)Math.Ceiling(hanziWidth - basePinyinWidth));
            
            // 返回拼音 + 空格，使用缓存提高性能
            return pinyin + GetCachedSpaces(spaceCount);
        }

        /// <summary>
        /// 判断是否是声调符号
        /// </summary>
        private static bool IsAccentMark(char c)
        {
            // Covers the four marked forms of each vowel and also the plain ü, so an unmarked ü
            // also counts 1.2.
            return "āáǎàēéěèīíǐìōóǒòūúǔùǖǘǚǜü".IndexOf(c) >= 0;
        }
    }
}
