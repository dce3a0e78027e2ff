using Xamarin.Forms;

namespace JalviFen.Core.Models
{
    /// <summary>
    /// One page of the calibration walkthrough.
    /// </summary>
    public class CalibrationStep
    {
        public string Step { get; set; }
        public string StepText { get; set; }
        public ImageSource ImgPrirozo { get; set; }
    }
}
