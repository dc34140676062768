/*
 * Converts Chinese text to pinyin in several layouts: syllables joined by a separator, initials
 * only, and character-with-reading pairs in either order. Each public conversion walks the input
 * one char at a time. Characters in the U+4E00–U+9FFF range go to GetPinyinForChar, and every
 * other char is copied through unchanged. GetPinyinForChar asks the pinyin4net library for one or
 * all readings. It then either turns a trailing tone digit into a marked vowel, using
 * FindVowelToMark and the static vowel table, or strips tones with RemoveTone. With polyphone
 * handling on, a character with several readings comes back comma-joined inside @@ and ##, so the
 * layout code can split and highlight them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using hyjiacan.py4n;

namespace ChinesePinyinConverter.Models
{
    /// <summary>
    /// 拼音转换器类，用于将汉字转换为拼音
    /// 支持带声调拼音、不带声调拼音、多音字处理和首字母提取
    /// 基于 pinyin4net 库实现
    /// </summary>
    public class PinyinConverter
    {
        // 声调映射表，用于将数字声调转换为声调符号
        private static readonly Dictionary<char, string> ToneNumberToMarkMap = new Dictionary<char, string>
        {
            { 'a', "aāáǎà" },
            { 'e', "eēéěè" },
            { 'i', "iīíǐì" },
            { 'o', "oōóǒò" },
            { 'u', "uūúǔù" },
            { 'v', "üǖǘǚǜ" },
            { 'ü', "üǖǘǚǜ" }
        };

        /// <summary>
        /// The converter keeps no per-instance state. Every member works only from its arguments
        /// and the shared read-only vowel table, so one instance can be reused for any number of
        /// calls.
        /// </summary>
        public PinyinConverter()
        {
            // 无需特殊初始化
        }

        /// <summary>
        /// 将汉字转换为拼音
        /// </summary>
        /// <param name="chinese">汉字文本</param>
        /// <param name="splitter">分隔符</param>
        /// <param name="withTone">是否带声调</param>
        /// <param name="polyphone">是否处理多音字</param>
        /// <param name="isFirstLetter">是否只返回首字母</param>
        /// <param name="firstLetterCase">首字母大小写（大写/小写）</param>
        /// <returns>拼音字符串</returns>
        public string GetPinyin(string chinese, string splitter = " ", bool withTone = true, bool polyphone = false, bool isFirstLetter = false, string firstLetterCase = "小写")
        {
            // Null and empty input both give an empty string rather than one empty line.
            if (string.IsNullOrEmpty(chinese))
            {
                return string.Empty;
            }

            // 按换行符分割文本
            var lines = chinese.Split(new[] { "\r\n", "\r", "\n" }, StringSplitOptions.None);
            // Blank lines are kept as empty entries, so the output has as many lines as the input.
            // Every line ending comes back as Environment.NewLine, which the exports split on.
            var pinyinLines = new List<string>();

            // Each input line is converted on its own, so the separator only goes between items on
            // the same line and never across a line break.
            foreach (var line in lines)
            {
                var chinesePinyins = new List<string>();
                
                // Spaces, Latin letters, digits and punctuation each stay as their own item and
                // get the separator around them. With the default separator, "a b" becomes "a", "
                // ", "b" joined by spaces, which gives "a   b" with three spaces.
                foreach (var c in line)
                {
                    if (IsChineseChar(c))
                    {
                        var pinyin = GetPinyinForChar(c, withTone, polyphone, isFirstLetter, firstLetterCase);
                        // A character whose lookup yields an empty string is dropped from the line
                        // and adds no separator. A lookup that throws gives back the character
                        // itself through the catch in GetPinyinForChar.
                        if (!string.IsNullOrEmpty(pinyin))
                        {
                            chinesePinyins.Add(pinyin);
                        }
                    }
                    else
                    {
                        chinesePinyins.Add(c.ToString());
                    }
                }
                
                // 每行的拼音用分隔符连接
                var lineResult = string.Join(splitter, chinesePinyins);
                pinyinLines.Add(lineResult);
            }

            // 不同行的拼音用换行符分隔
            return string.Join(Environment.NewLine, pinyinLines);
        }

        /// <summary>
        /// 获取汉字的首字母拼音
        /// </summary>
        /// <param name="chinese">汉字文本</param>
        /// <param name="polyphone">是否处理多音字</param>
        /// <param name="firstLetterCase">首字母大小写（大写/小写）</param>
        /// <returns>首字母拼音字符串</returns>
        public string GetFirstLetter(string chinese, bool polyphone = false, string firstLetterCase = "小写")
        {
            // Forces first-letter mode with an empty separator, so each converted character adds
            // one letter with nothing between them. withTone is passed as true, but first-letter
            // mode never reads it. In polyphone mode a multi-reading character still appears as
            // @@x,y## inside the result.
            return GetPinyin(chinese, "", true, polyphone, true, firstLetterCase);
        }

        /// <summary>
        /// 将汉字文本转换为“汉字(拼音)”格式
        /// </summary>
        /// <param name="chinese">汉字文本</param>
        /// <param name="withTone">是否带声调</param>
        /// <param name="polyphone">是否处理多音字</param>
        /// <param name="isFirstLetter">是否只返回首字母</param>
        /// <param name="firstLetterCase">首字母大小写（大写/小写）</param>
        /// <returns>汉字拼音格式文本</returns>
        public string GetChineseWithPinyin(string chinese, bool withTone = true, bool polyphone = false, bool isFirstLetter = false, string firstLetterCase = "小写")
        {
            if (string.IsNullOrEmpty(chinese))
            {
                return string.Empty;
            }

            // Unlike GetPinyin, the text is not split into lines. Line-break characters are copied
            // through like any other non-Chinese char, so a converted character just before a
            // break leaves its trailing space in front of the break.
            var result = new System.Text.StringBuilder();
            foreach (var c in chinese)
            {
                if (IsChineseChar(c))
                {
                    var pinyin = GetPinyinForChar(c, withTone, polyphone, isFirstLetter, firstLetterCase);
                    if (!string.IsNullOrEmpty(pinyin))
                    {
                        // Every converted character gets a trailing space. The final Trim removes
                        // the last one, along with any leading or trailing whitespace of the
                        // input.
                        result.AppendFormat("{0}({1}) ", c, pinyin);
                    }
                }
                else
                {
                    result.Append(c);
                }
            }
            return result.ToString().Trim();
        }

        /// <summary>
        /// 将汉字文本转换为“拼音(汉字)”格式（拼音在前，汉字在后）
        /// </summary>
        /// <param name="chinese">汉字文本</param>
        /// <param name="withTone">是否带声调</param>
        /// <param name="polyphone">是否处理多音字</param>
        /// <param name="isFirstLetter">是否只返回首字母</param>
        /// <param name="firstLetterCase">首字母大小写（大写/小写）</param>
        /// <returns>带有拼音的汉字格式文本</returns>
        public string GetPinyinWithChinese(string chinese, bool withTone = true, bool polyphone = false, bool isFirstLetter = false, string firstLetterCase = "小写")
        {
            if (string.IsNullOrEmpty(chinese))
            {
                return string.Empty;
            }

            // Same walk as GetChineseWithPinyin with the two parts swapped: each converted
            // character becomes "reading(character) ". The final Trim drops only the last trailing
            // space and any outer whitespace of the input.
            var result = new System.Text.StringBuilder();
            foreach (var c in chinese)
            {
                if (IsChineseChar(c))
                {
                    var pinyin = GetPinyinForChar(c, withTone, polyphone, isFirstLetter, firstLetterCase);
                    if (!string.IsNullOrEmpty(pinyin))
                    {
                        result.AppendFormat("{0}({1}) ", pinyin, c);
                    }
                }
                else
                {
                    result.Append(c);
                }
            }
            return result.ToString().Trim();
        }

        /// <summary>
        /// 获取单个汉字的拼音
        /// </summary>
        /// <param name="ch">汉字字符</param>
        /// <param name="withTone">是否带声调</param>
        /// <param name="polyphone">是否处理多音字</param>
        /// <param name="isFirstLetter">是否只返回首字母</param>
        /// <param name="firstLetterCase">首字母大小写（大写/小写）</param>
        /// <returns>拼音字符串</returns>
        private string GetPinyinForChar(char ch, bool withTone, bool polyphone, bool isFirstLetter = false, string firstLetterCase = "小写")
        {
            // Any exception from the library or from the string handling below is caught, and the
            // character is returned as it is. A failed lookup therefore shows the original
            // character instead of stopping the whole conversion.
            try
            {
                // Repeats the callers' range test. For a non-Chinese char the method just returns
                // it as a one-char string.
                if (IsChineseChar(ch))
                {
                    // First-letter mode ignores withTone and keeps only the first char of each
                    // reading. Only the exact string "大写" gives upper case; any other
                    // firstLetterCase value, including null, gives lower case.
                    if (isFirstLetter)
                    {
                        if (polyphone)
                        {
                            // Each reading contributes its own letter with no merging, so two
                            // readings that start with the same letter yield "@@x,x##" rather than
                            // one letter. An empty reading string makes Substring throw, which
                            // lands in the catch and returns the character.
                            var pinyinFirstLetters = Pinyin4Net.GetPinyin(ch, default(PinyinFormat));

                            if (pinyinFirstLetters == null || pinyinFirstLetters.Length == 0)
                            {
                                return string.Empty;
                            }

                            // 应用大小写转换
                            var convertedFirstLetters = pinyinFirstLetters.Select(p =>
                            {
                                var letter = p.Substring(0, 1);
                                return firstLetterCase == "大写" ? letter.ToUpper() : letter.ToLower();
                            }).ToArray();

                            var firstLetterResult = string.Join(",", convertedFirstLetters);

                            // 如果是多音字，添加特殊标记以便界面显示时高亮
                            if (convertedFirstLetters.Length > 1)
                            {
                                return $"@@{firstLetterResult}##"; // 添加特殊标记，便于后续处理
                            }

                            return firstLetterResult;
                        }

                        // Without polyphone handling only the library's first reading is used, so
                        // a multi-reading character gets one letter and no markers.
                        var firstPinyin = Pinyin4Net.GetFirstPinyin(ch, default(PinyinFormat));
                        if (string.IsNullOrEmpty(firstPinyin))
                        {
                            return string.Empty;
                        }

                        var firstLetter = firstPinyin.Substring(0, 1);
                        return firstLetterCase == "大写" ? firstLetter.ToUpper() : firstLetter.ToLower();
                    }
                    else
                    {
                        if (polyphone)
                        {
                            // Every reading is rewritten in the array, then all are comma-joined.
                            // Only a character with more than one reading is wrapped in @@ and ##,
                            // so single-reading characters look the same as in non-polyphone mode.
                            var pinyins = Pinyin4Net.GetPinyin(ch, default(PinyinFormat));

                            if (pinyins == null || pinyins.Length == 0)
                            {
                                return string.Empty;
                            }

                            if (withTone)
                            {
                                // 将数字声调转换为声调符号
                                for (int i = 0; i < pinyins.Length; i++)
                                {
                                    pinyins[i] = ConvertToneNumberToMark(pinyins[i]);
                                }
                            }
                            else
                            {
                                // 移除声调
                                for (int i = 0; i < pinyins.Length; i++)
                                {
                                    pinyins[i] = RemoveTone(pinyins[i]);
                                }
                            }

                            // 多音字情况，将所有可能的读音用逗号分隔
                            var polyphoneResult = string.Join(",", pinyins);
                            if (pinyins.Length > 1)
                            {
                                return $"@@{polyphoneResult}##"; // 添加特殊标记，便于后续处理
                            }

                            return polyphoneResult;
                        }

                        // Only the first reading is used. It goes to ConvertToneNumberToMark when
                        // withTone is set, otherwise to RemoveTone.
                        var singlePinyin = Pinyin4Net.GetFirstPinyin(ch, default(PinyinFormat));
                        if (string.IsNullOrEmpty(singlePinyin))
                        {
                            return string.Empty;
                        }

                        return withTone ? ConvertToneNumberToMark(singlePinyin) : RemoveTone(singlePinyin);
                    }
                }
                else
                {
                    return ch.ToString();
                }
            }
            catch (Exception)
            {
                // 如果转换失败，返回原字符
                return ch.ToString();
            }
        }

        /// <summary>
        /// 判断是否是中文字符
        /// </summary>
        /// <param name="c">待判断的字符</param>
        /// <returns>是否为中文字符</returns>
        private bool IsChineseChar(char c)
        {
            // Only the basic CJK Unified Ideographs block counts, tested per UTF-16 char.
            // Extension-block characters, including those stored as surrogate pairs, and
            // full-width punctuation such as '，' fall outside and are passed through unconverted.
            return c >= 0x4E00 && c <= 0x9FFF; // CJK统一汉字范围
        }

        /// <summary>
        /// 将数字声调转换为声调符号
        /// </summary>
        /// <param name="pinyin">包含数字声调的拼音</param>
        /// <returns>包含声调符号的拼音</returns>
        private string ConvertToneNumberToMark(string pinyin)
        {
            if (string.IsNullOrEmpty(pinyin))
            {
                return pinyin;
            }

            // 检查最后一个字符是否是数字（声调）
            if (!char.IsDigit(pinyin[pinyin.Length - 1]))
            {
                // A reading with no trailing digit is returned unchanged, so input that already
                // carries marks, or carries no tone, passes through as it is.
                return pinyin; // 没有声调数字，直接返回
            }

            char toneNumber = pinyin[pinyin.Length - 1];
            // Digits other than 1–4, such as 5 or 0, are only stripped and give the unmarked
            // syllable.
            if (toneNumber < '1' || toneNumber > '4')
            {
                // 不是有效的声调数字（1-4），移除数字
                return pinyin.Substring(0, pinyin.Length - 1);
            }

            // Subtracting '0' turns the digit char into 1–4, which then indexes the vowel table
            // string; index 0 there is the unmarked vowel.
            int tone = toneNumber - '0';
            string pinyinWithoutTone = pinyin.Substring(0, pinyin.Length - 1);

            // 找到需要添加声调的元音字母
            char vowelToMark = FindVowelToMark(pinyinWithoutTone);
            // When no vowel is found the digit-free syllable is returned unmarked, so "m2" gives
            // "m".
            if (vowelToMark != '\0' && ToneNumberToMarkMap.ContainsKey(vowelToMark))
            {
                // Each table string holds the plain vowel and then its marked forms for tones 1 to
                // 4, so the tone picks the mark directly. For "hao3", 'a' and tone 3 pick 'ǎ', and
                // Replace gives "hǎo". Both 'v' and 'ü' map to the ü forms, so "lv3" gives "lǚ".
                // Replace changes every occurrence of that vowel letter in the syllable.
                char markedVowel = ToneNumberToMarkMap[vowelToMark][tone];
                return pinyinWithoutTone.Replace(vowelToMark, markedVowel);
            }

            return pinyinWithoutTone;
        }

        /// <summary>
        /// 找到拼音中需要添加声调的元音字母
        /// 规则：a > e > ou 中的 o > 最后一个元音（ü 或写作 v）
        /// </summary>
        /// <param name="pinyin">不带声调的拼音</param>
        /// <returns>需要添加声调的元音字母，如果没有则返回'\0'</returns>
        private char FindVowelToMark(string pinyin)
        {
            if (string.IsNullOrEmpty(pinyin))
            {
                return '\0';
            }

            // 按优先级查找元音字母
            if (pinyin.Contains('a')) return 'a';
            // a wins, then e, then the o of ou. Otherwise the last vowel takes the mark, so "gui"
            // marks i and "liu" marks u.
            if (pinyin.Contains('e')) return 'e';
            // Checked before the last-vowel loop, because that loop would put the mark on the u of
            // "ou". For example, "gou" would be marked on u instead of o.
            if (pinyin.Contains("ou")) return 'o';
            for (int i = pinyin.Length - 1; i >= 0; i--)
            {
                if ("iouvü".Contains(pinyin[i])) return pinyin[i]; // 使用v或ü
            }

            return '\0'; // 没有找到元音
        }

        /// <summary>
        /// 去除拼音中的声调
        /// </summary>
        /// <param name="pinyin">带声调的拼音</param>
        /// <returns>不带声调的拼音</returns>
        public string RemoveTone(string pinyin)
        {
            if (string.IsNullOrEmpty(pinyin))
            {
                return pinyin;
            }

            // 使用更明确的逻辑处理每个字符
            var result = new System.Text.StringBuilder();
            
            foreach (char c in pinyin)
            {
                // ü 及其带声调形式统一转换为 v，其余只保留字母
                switch (c)
                {
                    // The plain ü and its four marked forms all become v, so every ü spelling
                    // comes out as the same letter.
                    case 'ü': result.Append('v'); break;
                    case 'ǖ': result.Append('v'); break;
                    case 'ǘ': result.Append('v'); break;
                    case 'ǚ': result.Append('v'); break;
                    case 'ǜ': result.Append('v'); break;
                    default: 
                        // Digits and any non-letter, such as an apostrophe or a space, are
                        // dropped, and letters are lowercased. A marked letter gives its plain
                        // letter, so "Lü3" becomes "lv" and "hǎo" becomes "hao".
                        if (char.IsLetter(c))
                        {
                            // FormD decomposes a marked vowel into its base letter followed by a
                            // combining mark, and [0] keeps just the base letter. An unmarked
                            // letter decomposes to itself.
                            result.Append(char.ToLower(c.ToString().Normalize(System.Text.NormalizationForm.FormD)[0]));
                        }
                        break;
                }
            }
            
            return result.ToString();
        }

        /// <summary>
        /// 为不带声调的拼音添加声调（保留原方法用于兼容性）
        /// </summary>
        /// <param name="pinyinWithoutTone">不带声调的拼音</param>
        /// <returns>带声调的拼音</returns>
        public string AddTone(string pinyinWithoutTone)
        {
            // 这个方法主要是为了保持API兼容性，实际转换通过内置方法处理
            return pinyinWithoutTone;
        }
    }
}
