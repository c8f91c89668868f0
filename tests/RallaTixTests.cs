using System;
using LANTENIA;
using Xunit;

public class RallaTixTests
{
    [Fact]
    public void GetImageQualityWithoutFrameIsRefused()
    {
        var info = new NW_ALBEVIO_ImageQuality_Info(new NW_ALBEVIO_ImageQuality_Info_InputData { Width = 10, Height = 10 });
        var e = Assert.Throws<Exception>(() => info.NW_ALBEVIO_GetImageQuality());
        Assert.Contains("input data is null", e.Message);
    }
}
