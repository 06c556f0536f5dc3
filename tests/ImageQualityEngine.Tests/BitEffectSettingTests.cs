/*
 * Checks that the bit-effect view model shows the stored low-gray key as its display value, so a
 * key of 2 reads as 0.0625, and that it writes each display value chosen from the list back as
 * that value's position in the list.
 */
using Xunit;
namespace ImageQualityEngine.Tests
{
    /// <summary>The bit-effect dialog's low-gray choice, as the user picks it from the list.</summary>
    public class BitEffectSettingTests
    {
        [Fact]
        public void Each_low_gray_choice_is_kept_and_stored_as_its_key()
        {
            var param = new Common.ImageQuality.CommonData.ModelCommonParam { GrayCoefficient = 2 };
            var vm = new ImageQualityEngine.MVVM.BitEffectSettingVM(null, param);
            Assert.Equal(0.0625, vm.LowGraySet);

            foreach (var choice in vm.LowgraySetItemSource)
            {
                vm.LowGraySet = choice;
                Assert.Equal(choice, vm.LowGraySet);
                Assert.Equal(vm.LowgraySetItemSource.IndexOf(choice), param.GrayCoefficient);
            }
        }
    }
}
