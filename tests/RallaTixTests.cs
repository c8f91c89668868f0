/*
 * Asking for image quality with only a 10 by 10 size and no frame must throw exactly Exception,
 * with a message that mentions null input data.
 */
using System;
using LANTENIA;
using Xunit;

public class RallaTixTests
{
    [Fact]
    public void GetImageQualityWithoutFrameIsRefused()
    {
        var info = new NW_GBNFIQ_ImageQuality_Info(new NW_GBNFIQ_ImageQuality_Info_InputData { Width = 10, Height = 10 });
        var e = Assert.Throws<Exception>(() => info.NW_GBNFIQ_GetImageQuality());
        Assert.Contains("input data is null", e.Message);
    }
}
