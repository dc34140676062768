/*
 * Exposes the view model's bindable state. Each option setter stores its value, raises
 * PropertyChanged for itself and for any derived visibility flag, and then calls ConvertText, so
 * the output is recomputed at once. The setters do not compare with the old value, so assigning an
 * unchanged value also reconverts. OutputText also announces FormattedOutputText, which is rebuilt
 * from OutputText on every read.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Documents;
using System.Windows.Input;

namespace ChinesePinyinConverter.ViewModels
{
    public partial class MainViewModel : INotifyPropertyChanged
    {
        #region 属性变更通知
        
        public event PropertyChangedEventHandler? PropertyChanged;
        
        /// <summary>
        /// 触发属性变更通知
        /// </summary>
        protected virtual void OnPropertyChanged([CallerMemberName] string? propertyName = null)
        {
            // CallerMemberName supplies the caller's name when none is given, but the setters here
            // pass nameof explicitly.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        
        #endregion

        #region 公共属性

        public string InputText
        {
            get { return _inputText; }
            set
            {
                // Each assignment, even of the same text, reconverts the whole input.
                _inputText = value;
                OnPropertyChanged(nameof(InputText));
                // 输入文本变化时自动转换
                ConvertText();
            }
        }

        public string OutputText
        {
            get { return _outputText; }
            set
            {
                _outputText = value;
                OnPropertyChanged(nameof(OutputText));
                // FormattedOutputText is computed from OutputText on every read, so announcing it
                // here is what makes the preview rebuild its FlowDocument.
                OnPropertyChanged(nameof(FormattedOutputText));
            }
        }

        // 返回排版后的输出文本
        public FlowDocument FormattedOutputText => GenerateFlowDocument(OutputText);

        public bool SupportPolyphone
        {
            get => _supportPolyphone;
            set
            {
                _supportPolyphone = value;
                OnPropertyChanged(nameof(SupportPolyphone));
                // 多音字设置变化时自动转换
                ConvertText();
            }
        }

        public string Separator
        {
            get => _separator;
            set
            {
                // Only the standard layout uses the separator, but changing it still reconverts
                // whichever layout is selected.
                _separator = value;
                OnPropertyChanged(nameof(Separator));
                // 分隔符变化时自动转换
                ConvertText();
            }
        }

        public string SelectedConvertMode
        {
            get => _selectedConvertMode;
            set
            {
                _selectedConvertMode = value;
                OnPropertyChanged(nameof(SelectedConvertMode));
                // The first-letter case options depend on the mode, so their visibility is
                // announced before converting.
                OnPropertyChanged(nameof(IsFirstLetterOptionsVisible));
                // 转换模式变化时自动转换
                ConvertText();
            }
        }

        public string SelectedOutputFormat
        {
            get => _selectedOutputFormat;
            set
            {
                _selectedOutputFormat = value;
                OnPropertyChanged(nameof(SelectedOutputFormat));
                OnPropertyChanged(nameof(IsSeparatorVisible));
                OnPropertyChanged(nameof(IsSupportPolyphoneEnabled));
                // 输出格式变化时自动转换
                ConvertText();
            }
        }

        /// <summary>
        /// True only for the exact string 标准格式, the layout whose branch passes the separator on.
        /// </summary>
        public bool IsSeparatorVisible => SelectedOutputFormat == "标准格式";

        public bool IsSupportPolyphoneEnabled => true; // 始终允许开启多音字支持

        public bool IsFirstLetterOptionsVisible => SelectedConvertMode == "首字母";

        public string FirstLetterCase
        {
            get => _firstLetterCase;
            set
            {
                _firstLetterCase = value;
                // The case is part of the pinyin cache key, so switching it reconverts without
                // reusing entries made in the other case.
                OnPropertyChanged(nameof(FirstLetterCase));
                // 首字母大小写变化时自动转换
                ConvertText();
            }
        }

        /// <summary>
        /// Get-only lists filled once in the constructor; their strings are the exact values the
        /// conversion and export code compare against.
        /// </summary>
        public ObservableCollection<string> ConvertModeOptions { get; }
        public ObservableCollection<string> OutputFormatOptions { get; }
        public ObservableCollection<string> SeparatorOptions { get; }
        public ObservableCollection<string> FirstLetterCaseOptions { get; }

        /// <summary>
        /// Each command is a RelayCommand wrapping one private method, created in the constructor.
        /// </summary>
        public ICommand ConvertCommand { get; }
        public ICommand ClearCommand { get; }
        public ICommand CopyCommand { get; }
        public ICommand ExportToExcelCommand { get; }
        public ICommand ExportToWordCommand { get; }
        
        #endregion
    }
}
