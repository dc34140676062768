/*
 * Holds the view model's private state and constructor: backing fields with their default
 * selections, the per-character pinyin cache, and the commands and option lists the view binds to.
 * The default mode, layout and case strings must appear among the option strings added here,
 * because the conversion code compares them by exact text.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Threading;
using ChinesePinyinConverter.Models;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using Microsoft.Win32;
using OfficeOpenXml;
using OfficeOpenXml.Style;

namespace ChinesePinyinConverter.ViewModels
{
    public partial class MainViewModel : INotifyPropertyChanged
    {
        #region 私有字段
        
        /// <summary>
        /// Shared converter used by the standard, text-before and text-after layouts and for
        /// removing tones.
        /// </summary>
        private readonly PinyinConverter _pinyinConverter;
        private bool _supportPolyphone;
        private string _inputText = string.Empty;
        private string _outputText = string.Empty;
        /// <summary>
        /// Defaults: space separator, 带声调 mode, 标准格式 layout and 小写 case, each equal to an entry in
        /// the option lists below.
        /// </summary>
        private string _separator = " ";
        private string _selectedConvertMode = "带声调";
        private string _selectedOutputFormat = "标准格式";
        private string _firstLetterCase = "小写";
        
        // 添加拼音缓存字典，优化性能
        private readonly Dictionary<(char ch, bool withTone, bool polyphone, bool isFirstLetter, string letterCase), string> _pinyinCache = new Dictionary<(char ch, bool withTone, bool polyphone, bool isFirstLetter, string letterCase), string>();
        
        #endregion
        
        #region 构造函数
        
        /// <summary>
        /// Nothing is converted here, so the output stays empty until a setter or ConvertCommand
        /// runs ConvertText.
        /// </summary>
        public MainViewModel()
        {
            _pinyinConverter = new PinyinConverter();
            
            // 初始化命令
            ConvertCommand = new RelayCommand(ConvertText);
            ClearCommand = new RelayCommand(ClearText);
            CopyCommand = new RelayCommand(CopyText);
            ExportToExcelCommand = new RelayCommand(ExportToExcel);
            ExportToWordCommand = new RelayCommand(ExportToWord);
            
            // 初始化选项集合
            ConvertModeOptions = new ObservableCollection<string>
            {
                "带声调",
                "不带声调",
                "声调数字",
                "首字母"
            };
            
            // These strings must match the cases in GetFormattedPinyin and the layout checks in
            // the export code; the list order is the order offered.
            OutputFormatOptions = new ObservableCollection<string>
            {
                "标准格式",
                "文字在前",
                "文字在后",
                "文字在上",
                "文字在下"
            };
            
            // The chosen string is passed unchanged to the standard layout as the separator
            // between syllables.
            SeparatorOptions = new ObservableCollection<string>
            {
                " ",
                "-",
                "_",
                "|",
                ";"
            };
            
            // GetPinyinForChar upper-cases only for 大写, so any other value yields lower case.
            FirstLetterCaseOptions = new ObservableCollection<string>
            {
                "小写",
                "大写"
            };
        }
        
        #endregion
    }
}
