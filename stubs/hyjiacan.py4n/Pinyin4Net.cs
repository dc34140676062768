// 替代品（stand-in）：NuGet 在此不提供 hyjiacan.py4n (Pinyin4Net) 包。
// 这里只有程序调用的两个方法，每个汉字的读音取自 Debian unicode-data 包安装的 Unihan 数据库
// （/usr/share/unicode/Unihan_Readings.txt.bz2）。
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using ICSharpCode.SharpZipLib.BZip2;

namespace hyjiacan.py4n
{
    /// <summary>
    /// 拼音输出格式。程序只使用默认值：小写，声调写作末尾数字（1–4，轻声为 5），ü 写作 v
    /// </summary>
    public enum PinyinFormat
    {
    }

    /// <summary>
    /// 汉字拼音查询
    /// </summary>
    public static class Pinyin4Net
    {
        #region 数据

        /// <summary>
        /// Unihan 读音数据文件
        /// </summary>
        private const string UnihanReadingsPath = "/usr/share/unicode/Unihan_Readings.txt.bz2";

        /// <summary>
        /// 每个字符的全部读音，最常用的在前；首次查询时加载一次
        /// </summary>
        private static readonly Lazy<Dictionary<char, string[]>> Readings = new Lazy<Dictionary<char, string[]>>(LoadReadings);

        #endregion

        #region 公共方法

        /// <summary>
        /// 获取汉字的全部读音，最常用的在前；没有读音时返回空数组。每次返回新数组
        /// </summary>
        /// <param name="ch">汉字字符</param>
        /// <param name="format">输出格式</param>
        /// <returns>读音数组，如 "hao3"、"lv4"、"men5"</returns>
        public static string[] GetPinyin(char ch, PinyinFormat format)
        {
            // The format argument is ignored and every reading comes back lowercase with a
            // trailing tone digit and ü written as v, whereas the library changes its output to
            // match the PinyinFormat flags that are passed in.
            return Readings.Value.TryGetValue(ch, out var readings) ? (string[])readings.Clone() : new string[0];
        }

        /// <summary>
        /// 获取汉字最常用的读音；没有读音时返回 null
        /// </summary>
        /// <param name="ch">汉字字符</param>
        /// <param name="format">输出格式</param>
        /// <returns>读音，如 "hao3"</returns>
        public static string? GetFirstPinyin(char ch, PinyinFormat format)
        {
            // The format argument is ignored here too, and the reading returned is the first
            // kMandarin value from the Unihan file, whereas the library formats its answer by the
            // flags it is given.
            return Readings.Value.TryGetValue(ch, out var readings) ? readings[0] : null;
        }

        #endregion

        #region 加载

        /// <summary>
        /// 读取 Unihan 的 kMandarin、kXHC1983、kTGHZ2013 字段：kMandarin 的第一个值是最常用的读音，
        /// 其后是 kXHC1983 与 kTGHZ2013 中的其他读音，各取一次
        /// </summary>
        private static Dictionary<char, string[]> LoadReadings()
        {
            var fields = new[] { "kMandarin", "kXHC1983", "kTGHZ2013" };
            var values = new Dictionary<char, string[]>();

            using (var reader = new StreamReader(new BZip2InputStream(File.OpenRead(UnihanReadingsPath)), Encoding.UTF8))
            {
                string? line;
                while ((line = reader.ReadLine()) != null)
                {
                    // 格式：U+597D<TAB>kXHC1983<TAB>0445.030:hǎo 0448.030:hào
                    var parts = line.Split('\t');
                    int field = parts.Length == 3 ? Array.IndexOf(fields, parts[1]) : -1;
                    if (field < 0 || !parts[0].StartsWith("U+") || parts[0].Length > 6)
                    {
                        continue;
                    }

                    char ch = (char)int.Parse(parts[0].Substring(2), NumberStyles.HexNumber);
                    if (!values.TryGetValue(ch, out var charValues))
                    {
                        charValues = new string[fields.Length];
                        values[ch] = charValues;
                    }
                    charValues[field] = parts[2];
                }
            }

            var readings = new Dictionary<char, string[]>();
            foreach (var entry in values)
            {
                var syllables = new List<string>();
                if (entry.Value[0] != null)
                {
                    syllables.Add(entry.Value[0].Split(' ')[0]);
                }
                foreach (var value in entry.Value.Skip(1).Where(v => v != null))
                {
                    // 字典字段的每一项是“页码:读音”
                    syllables.AddRange(value.Split(' ').Select(item => item.Substring(item.LastIndexOf(':') + 1)));
                }
                readings[entry.Key] = syllables.Select(ToToneNumber).Distinct().ToArray();
            }
            return readings;
        }

        /// <summary>
        /// 将带声调符号的拼音（"hǎo"、"lǜ"、"ńg"）转换为数字声调形式（"hao3"、"lv4"、"ng2"）
        /// </summary>
        private static string ToToneNumber(string syllable)
        {
            int tone = 5;
            var letters = new StringBuilder();
            // 分解后声调符号成为组合字符：ǜ = u + U+0308 + U+0300
            foreach (char c in syllable.Normalize(NormalizationForm.FormD))
            {
                switch (c)
                {
                    case '\u0304': tone = 1; break;
                    case '\u0301': tone = 2; break;
                    case '\u030C': tone = 3; break;
                    case '\u0300': tone = 4; break;
                    case '\u0308': letters[letters.Length - 1] = 'v'; break;
                    default:
                        if (char.IsLetter(c))
                        {
                            letters.Append(char.ToLowerInvariant(c));
                        }
                        break;
                }
            }
            return letters.ToString() + tone;
        }

        #endregion
    }
}
