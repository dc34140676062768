/*
 * Turns the input text into the output string for the selected conversion mode and output layout,
 * and copies that output to the clipboard. ConvertText picks tone-marked, toneless, first-letter
 * or tone-number output. GetFormattedPinyin then routes by layout, either to the shared converter
 * or, for the two aligned layouts, to TextAlignmentHelper with GetPinyinForChar as the
 * per-character callback. GetPinyinForChar stores each result in _pinyinCache and wraps
 * multi-reading results in @@...## markers, which the preview and export code later highlight or
 * strip. Tone numbers come from building tone-marked pinyin first and then rewriting each marked
 * vowel as its base letter plus a digit.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using ChinesePinyinConverter.Models;
using hyjiacan.py4n;

namespace ChinesePinyinConverter.ViewModels
{
    public partial class MainViewModel
    {
        #region 拼音转换

        /// <summary>
        /// Runs from every setter of input, mode, layout, separator, polyphone or case, and writes
        /// its result through OutputText so the preview follows.
        /// </summary>
        private void ConvertText()
        {
            // Whitespace-only input clears the output instead of converting, so no layout ever
            // receives blank text.
            if (string.IsNullOrWhiteSpace(_inputText))
            {
                OutputText = string.Empty;
                return;
            }

            string result;
            
            // 根据转换模式决定转换方式
            if (SelectedConvertMode == "声调数字")
            {
                // Tone numbers are derived from tone-marked output rather than requested from the
                // converter; see GetPinyinWithToneNumbers.
                result = GetPinyinWithToneNumbers();
            }
            else
            {
                bool withTone = SelectedConvertMode == "带声调" || SelectedConvertMode == "声调数字";
                // 带声调 passes true, while 不带声调 and 首字母 pass false; first-letter output is chosen
                // separately inside GetFormattedPinyin.
                result = GetFormattedPinyin(withTone);
            }

            OutputText = result;
        }

        /// <summary>
        /// Builds tone-marked pinyin in the current layout and then rewrites it, so layout,
        /// separators and @@...## markers survive and only marked vowels change. For example, hǎo
        /// becomes ha3o, because the digit goes right after the vowel it replaces.
        /// </summary>
        private string GetPinyinWithToneNumbers()
        {
            // 先获取带声调的拼音
            string pinyinWithTone = GetFormattedPinyin(true);
            
            // 转换声调符号为数字
            return ConvertToneMarksToNumbers(pinyinWithTone);
        }

        /// <summary>
        /// Routes by SelectedOutputFormat: the standard, text-before and text-after layouts go to
        /// the shared converter, and the two aligned layouts go to TextAlignmentHelper. Any
        /// unrecognised format string falls to the standard branch.
        /// </summary>
        private string GetFormattedPinyin(bool withTone)
        {
            string result;
            // Separator is passed on only in the standard layout. The aligned layouts read
            // FirstLetterCase inside GetPinyinForChar.
            bool isFirstLetter = SelectedConvertMode == "首字母";
            
            // 根据输出格式选择不同的转换方式
            switch (SelectedOutputFormat)
            {
                case "文字在前":
                    result = _pinyinConverter.GetChineseWithPinyin(_inputText, withTone, SupportPolyphone, isFirstLetter, FirstLetterCase);
                    break;
                
                case "文字在后":
                    result = _pinyinConverter.GetPinyinWithChinese(_inputText, withTone, SupportPolyphone, isFirstLetter, FirstLetterCase);
                    break;
                
                case "文字在上":
                    // true puts the character row above the pinyin row; the next case passes false
                    // for the reverse order.
                    result = FormatAlignedText(_inputText, withTone, SupportPolyphone, true, isFirstLetter);
                    break;
                
                case "文字在下":
                    result = FormatAlignedText(_inputText, withTone, SupportPolyphone, false, isFirstLetter);
                    break;
                
                default: // 标准格式
                    result = _pinyinConverter.GetPinyin(_inputText, Separator, withTone, SupportPolyphone, isFirstLetter, FirstLetterCase);
                    break;
            }
            
            return result;
        }

        private string FormatAlignedText(string text, bool withTone, bool polyphone, bool isTextAbove)
        {
            // 使用共享的对齐格式化方法，确保与Word导出一致
            return TextAlignmentHelper.FormatAlignedText(
                text,
                ch => GetPinyinForChar(ch, withTone, polyphone),
                isTextAbove
            );
        }
        
        /// <summary>
        /// Passes GetPinyinForChar as a per-character callback, so aligned output gets that
        /// method's cache, first-letter handling and @@...## markers.
        /// </summary>
        private string FormatAlignedText(string text, bool withTone, bool polyphone, bool isTextAbove, bool isFirstLetter)
        {
            // 使用共享的对齐格式化方法，确保与Word导出一致
            return TextAlignmentHelper.FormatAlignedText(
                text,
                ch => GetPinyinForChar(ch, withTone, polyphone, isFirstLetter),
                isTextAbove
            );
        }
        
        // 检查是否为中文字符
        private bool IsChineseChar(char c)
        {
            // Only the CJK Unified Ideographs block U+4E00 to U+9FFF counts. Extension blocks, and
            // characters stored as surrogate pairs, pass through unchanged.
            return c >= '\u4e00' && c <= '\u9fff';
        }

        private string GetPinyinForChar(char ch, bool withTone, bool polyphone, bool isFirstLetter = false)
        {
            // The key holds every input that changes the result, FirstLetterCase included, so
            // switching case cannot return a cached string in the other case.
            var cacheKey = (ch, withTone, polyphone, isFirstLetter, FirstLetterCase);
            
            // 尝试从缓存获取
            if (_pinyinCache.TryGetValue(cacheKey, out string? cachedResult))
            {
                return cachedResult;
            }
            
            if (!IsChineseChar(ch))
            {
                // Letters, digits, punctuation and other non-Chinese characters are cached as
                // themselves.
                _pinyinCache[cacheKey] = ch.ToString();
                return ch.ToString();
            }

            // This default stays the result when the library returns nothing usable.
            string result = ch.ToString();

            try
            {
                if (isFirstLetter)
                {
                    if (polyphone)
                    {
                        // Polyphone first-letter mode takes the first letter of every reading.
                        // Letters are not deduplicated, so two readings that both start with z
                        // give z,z.
                        string[] pinyins = Pinyin4Net.GetPinyin(ch, default(PinyinFormat));
                        if (pinyins != null && pinyins.Length > 0)
                        {
                            List<string> firstLetters = new List<string>();
                            foreach (string p in pinyins)
                            {
                                if (!string.IsNullOrEmpty(p))
                                {
                                    string firstLetter = p.Substring(0, 1);
                                    firstLetter = FirstLetterCase == "大写" ? 
                                        firstLetter.ToUpper() : firstLetter.ToLower();
                                    firstLetters.Add(firstLetter);
                                }
                            }
                            result = string.Join(",", firstLetters);
                            // Only more than one letter is wrapped: two readings give, for
                            // example, @@h,x## in the chosen case, while a single reading stays a
                            // bare letter.
                            if (firstLetters.Count > 1)
                            {
                                result = $"@@{result}##";
                            }
                        }
                    }
                    else
                    {
                        // Without polyphone support only the first reading is used, reduced to its
                        // first letter in the chosen case.
                        string pinyin = Pinyin4Net.GetFirstPinyin(ch, default(PinyinFormat)) ?? string.Empty;
                        if (!string.IsNullOrEmpty(pinyin))
                        {
                            result = pinyin.Substring(0, 1);
                            result = FirstLetterCase == "大写" ? result.ToUpper() : result.ToLower();
                        }
                    }
                }
                else if (polyphone)
                {
                    // Every reading is rewritten in place before joining, either to tone marks or
                    // with the tone removed; null entries become empty strings first.
                    string[] pinyins = Pinyin4Net.GetPinyin(ch, default(PinyinFormat));
                    if (pinyins != null && pinyins.Length > 0)
                    {
                        if (withTone)
                        {
                            for (int i = 0; i < pinyins.Length; i++)
                            {
                                string pinyin = pinyins[i] ?? string.Empty;
                                pinyins[i] = ConvertToneNumberToMark(pinyin);
                            }
                        }
                        else
                        {
                            for (int j = 0; j < pinyins.Length; j++)
                            {
                                string pinyin = pinyins[j] ?? string.Empty;
                                pinyins[j] = _pinyinConverter.RemoveTone(pinyin);
                            }
                        }
                        // Readings are comma-joined and wrapped when there are several. For
                        // example, hang2 and xing2 become @@háng,xíng## with tones on, and that
                        // comma is what IsCharacterPolyphone tests for.
                        result = string.Join(",", pinyins);
                        if (pinyins.Length > 1)
                        {
                            result = $"@@{result}##";
                        }
                    }
                }
                else
                {
                    // Single-reading path: the first reading gets tone marks or loses its tone,
                    // and an empty reading leaves the character itself.
                    string pinyin = Pinyin4Net.GetFirstPinyin(ch, default(PinyinFormat)) ?? string.Empty;
                    if (!string.IsNullOrEmpty(pinyin))
                    {
                        if (withTone)
                        {
                            pinyin = ConvertToneNumberToMark(pinyin);
                        }
                        else
                        {
                            pinyin = _pinyinConverter.RemoveTone(pinyin);
                        }
                        result = pinyin;
                    }
                }
            }
            catch (Exception)
            {
                // Any exception from the library or the tone helpers falls back to the character
                // itself, and that fallback is cached like a normal result.
                result = ch.ToString();
            }
            
            // 将结果存入缓存
            _pinyinCache[cacheKey] = result;
            return result;
        }

        /// <summary>
        /// Converts a numbered syllable to a tone-marked one. A string without a trailing digit
        /// comes back unchanged, and a trailing digit outside 1 to 4 is simply dropped. Example:
        /// hao3 gives tone 3 and base hao, FindVowelToMark picks a, and index 3 of aāáǎà is ǎ, so
        /// the result is hǎo.
        /// </summary>
        private string ConvertToneNumberToMark(string pinyin)
        {
            if (string.IsNullOrEmpty(pinyin))
                return pinyin;

            if (!char.IsDigit(pinyin[pinyin.Length - 1]))
                return pinyin;

            char toneChar = pinyin[pinyin.Length - 1];
            if (toneChar < '1' || toneChar > '4')
                return pinyin.Substring(0, pinyin.Length - 1);

            int tone = toneChar - '0';
            string pinyinWithoutTone = pinyin.Substring(0, pinyin.Length - 1);

            char vowelToMark = FindVowelToMark(pinyinWithoutTone);
            // Each string holds the bare vowel at index 0 and tones 1 to 4 at indices 1 to 4, so
            // the tone number indexes it directly; v and ü share the ü row.
            Dictionary<char, string> toneMarks = new Dictionary<char, string>
            {
                { 'a', "aāáǎà" },
                { 'e', "eēéěè" },
                { 'i', "iīíǐì" },
                { 'o', "oōóǒò" },
                { 'u', "uūúǔù" },
                { 'v', "üǖǘǚǜ" },
                { 'ü', "üǖǘǚǜ" }
            };

            if (vowelToMark != '\0' && toneMarks.ContainsKey(vowelToMark))
            {
                char markedVowel = toneMarks[vowelToMark][tone];
                // Replace changes every occurrence of the chosen vowel in the syllable, not only
                // the first.
                return pinyinWithoutTone.Replace(vowelToMark, markedVowel);
            }

            // A syllable with no vowel, such as m or ng, loses its digit and gets no mark.
            return pinyinWithoutTone;
        }

        /// <summary>
        /// Chooses the vowel that carries the mark: a wins, then e, then the o of ou, and otherwise
        /// the last vowel, so gui marks i and liu marks u. Returns the null character when there is
        /// no vowel.
        /// </summary>
        private char FindVowelToMark(string pinyin)
        {
            if (pinyin.Contains('a')) return 'a';
            if (pinyin.Contains('e')) return 'e';
            if (pinyin.Contains("ou")) return 'o';
            
            for (int i = pinyin.Length - 1; i >= 0; i--)
            {
                char c = pinyin[i];
                if ("aeiouvü".Contains(c))
                {
                    return c;
                }
            }
            
            return '\0';
        }

        // 转换声调符号为数字
        private string ConvertToneMarksToNumbers(string pinyin)
        {
            // Null or empty input is returned as it is.
            if (string.IsNullOrEmpty(pinyin)) return pinyin;
            
            // 声调对应的数字
            Dictionary<char, char> toneNumberMap = new Dictionary<char, char>
            {
                { 'ā', '1' }, { 'á', '2' }, { 'ǎ', '3' }, { 'à', '4' },
                { 'ē', '1' }, { 'é', '2' }, { 'ě', '3' }, { 'è', '4' },
                { 'ī', '1' }, { 'í', '2' }, { 'ǐ', '3' }, { 'ì', '4' },
                { 'ō', '1' }, { 'ó', '2' }, { 'ǒ', '3' }, { 'ò', '4' },
                { 'ū', '1' }, { 'ú', '2' }, { 'ǔ', '3' }, { 'ù', '4' },
                { 'ǖ', '1' }, { 'ǘ', '2' }, { 'ǚ', '3' }, { 'ǜ', '4' },
                { 'ń', '2' }, { 'ň', '3' }
            };
            
            StringBuilder result = new StringBuilder();
            
            foreach (char c in pinyin)
            {
                // Each marked vowel, and the two marked n forms, becomes its base letter followed
                // at once by the tone digit. Every other character, including tabs, separators and
                // the @@ and ## markers, is copied unchanged.
                if (toneNumberMap.ContainsKey(c))
                {
                    // 去除声调符号，在基本字母后紧跟声调数字
                    string? baseChar = _pinyinConverter.RemoveTone(c.ToString());
                    // If RemoveTone yields nothing, the marked character is kept as it is, with no
                    // digit added.
                    if (!string.IsNullOrEmpty(baseChar))
                    {
                        result.Append(baseChar[0]);
                        result.Append(toneNumberMap[c]);
                    }
                    else
                    {
                        result.Append(c);
                    }
                }
                else
                {
                    result.Append(c);
                }
            }
            
            return result.ToString();
        }
        
        #endregion

        #region 导出和复制功能

        /// <summary>
        /// 复制输出结果到剪贴板，采用最稳定的方式
        /// </summary>
        private void CopyText()
        {
            // 如果输出为空，无需复制
            if (string.IsNullOrEmpty(OutputText))
            {
                MessageBox.Show("输出结果为空，无法复制", "提示", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            // Both clipboard steps run through the dispatcher, so they execute on the UI thread,
            // which the WPF clipboard requires.
            try
            {
                // 清空剪贴板
                Application.Current.Dispatcher.Invoke(() => 
                {
                    System.Windows.Clipboard.Clear();
                    // The true argument keeps the text on the clipboard after the application
                    // exits.
                    System.Windows.Clipboard.SetDataObject(OutputText, true);
                });
                
                // 确认剪贴板内容已正确设置
                string copiedText = string.Empty;
                // Reads the clipboard back and compares it with OutputText, so any mismatch is
                // reported as a failure instead of a success.
                Application.Current.Dispatcher.Invoke(() => 
                {
                    if (System.Windows.Clipboard.ContainsText())
                    {
                        copiedText = System.Windows.Clipboard.GetText();
                    }
                });
                
                if (copiedText == OutputText)
                {
                    // 显示成功提示
                    MessageBox.Show("输出结果已成功复制到剪贴板", "复制成功", MessageBoxButton.OK, MessageBoxImage.Information);
                }
                else
                {
                    MessageBox.Show("复制失败: 无法验证剪贴板内容", "复制失败", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
            catch (Exception ex)
            {
                // Clipboard access errors end here, such as the clipboard being held open by
                // another process.
                MessageBox.Show($"复制失败: {ex.Message}", "复制错误", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
        
        #endregion
    }
}
