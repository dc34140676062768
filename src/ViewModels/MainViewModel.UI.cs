/*
 * Clears both the input and the output text through their property setters.
 */
using ChinesePinyinConverter.Models;

namespace ChinesePinyinConverter.ViewModels
{
    public partial class MainViewModel
    {
        #region UI操作方法

        private void ClearText()
        {
            InputText = string.Empty;
            OutputText = string.Empty;
        }

        #endregion
    }
}
