using ChinesePinyinConverter.ViewModels;
using Xunit;

namespace ChinesePinyinConverter.Tests
{
    /// <summary>
    /// 拼音转换：MainViewModel 按窗口的设置方式使用
    /// </summary>
    public class ConversionTests
    {
        [Fact]
        public void ToneMarksInStandardLayout()
        {
            var viewModel = new MainViewModel { InputText = "你好" };

            Assert.Equal("nǐ hǎo", viewModel.OutputText);
        }
    }
}
