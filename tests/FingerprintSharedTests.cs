/*
 * Checks, without a running device, the pieces both fingerprint VDMs share: the ISO 19794-4 record
 * builder, BER request and response round trips, the diagnostic mask text, NFIQ quality scoring,
 * service log files, the user feedback XML and device names. Types in the zalte assembly are found
 * by name through reflection and driven through their properties and Serialize/Deserialize. The
 * static constructor runs FingerprintVdm's static constructor first, so paths built from the
 * application base below are formed the same way as in the VDM tests.
 */
extern alias zalte;
using System;
using System.DirectoryServices.Protocols;
using System.Linq;
using System.Reflection;
using MelvoTra;
using Xunit;

/// <summary>The classes the two fingerprint VDMs share.</summary>
public class FingerprintSharedTests
{
    /// <summary>
    /// Assembly of the aliased ZalteRo build; the BER message types and GBMSAPI_Util are looked up
    /// in it by full name.
    /// </summary>
    static readonly Assembly zalteRo = typeof(zalte::ZalteRo.ZalteRo).Assembly;

    /// <summary>The application base ends with its separator, as FingerprintVdm sets it.</summary>
    static FingerprintSharedTests() => System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(FingerprintVdm).TypeHandle);

    /// <summary>
    /// Reads size bytes most significant first; for example the bytes 0x01, 0xF4 give 1 * 256 + 244
    /// = 500. The callers here use sizes up to 6.
    /// </summary>
    static int BigEndian(byte[] b, int at, int size)
    {
        int v = 0;
        for (int k = 0; k < size; k++) v = v << 8 | b[at + k];
        return v;
    }

    [Fact]
    public void IsoRecordHoldsTheHeadersAndThePixels()
    {
        var pixels = new byte[] { 1, 2, 3, 4, 5, 6 };
        // A 3 by 2 image; the 7 lands at offset 36 and the 80 at offset 39, the bytes Records.Read
        // takes as finger position and quality.
        var record = ImageISOData.GetISOData(pixels, 3, 2, 7, 80);
        // 46 header bytes precede the pixels, so 6 pixels give 52.
        Assert.Equal(6 + 46, record.Length);
        Assert.Equal("FIR\0" + "010\0", System.Text.Encoding.ASCII.GetString(record, 0, 8));
        // The 6-byte field at offset 8 holds the whole record's length, 52 here.
        Assert.Equal(record.Length, BigEndian(record, 8, 6));
        Assert.Equal(1, record[18]);
        Assert.Equal(500, BigEndian(record, 20, 2));
        Assert.Equal(8, record[28]);
        // The 4-byte length at offset 32 counts from there to the end: 14 header bytes plus 6
        // pixels gives 20, and 32 + 20 = 52.
        Assert.Equal(6 + 14, BigEndian(record, 32, 4));
        Assert.Equal(new byte[] { 7, 1, 1, 80 }, new[] { record[36], record[37], record[38], record[39] });
        Assert.Equal(3, BigEndian(record, 41, 2));
        Assert.Equal(2, BigEndian(record, 43, 2));
        // Pixels are copied unchanged from offset 46 to the end.
        Assert.Equal(pixels, new ArraySegment<byte>(record, 46, 6));
    }

    [Fact]
    public void StreamResponseIsReadBackWithTheRequestId()
    {
        var request = Activator.CreateInstance(zalteRo.GetType("ZalteRo.ImageBERRequest"));
        // Ten trailing bytes follow the encoded sequence, and the RequestId must still be read
        // from the first part.
        request.GetType().GetMethod("Deserialize").Invoke(request, new object[] { BerConverter.Encode("{ees}", 0, 1, "id-1").Concat(new byte[10]).ToArray() });
        var id = (string)request.GetType().GetProperty("RequestId").GetValue(request);
        Assert.Equal("id-1", id);

        var response = Activator.CreateInstance(zalteRo.GetType("ZalteRo.ImageBERResponse"));
        var ret = Activator.CreateInstance(zalteRo.GetType("ZalteRo.ImageBERReturn"));
        ret.GetType().GetProperty("ReturnValue").SetValue(ret, 1);
        var sample = Activator.CreateInstance(zalteRo.GetType("ZalteRo.ImageBERBiometricSample"));
        sample.GetType().GetProperty("Format").SetValue(sample, "ISO_IEC_19794_4_2005");
        sample.GetType().GetProperty("Data").SetValue(sample, new byte[] { 9, 8, 7 });
        response.GetType().GetProperty("RequestId").SetValue(response, id);
        response.GetType().GetProperty("Return").SetValue(response, ret);
        response.GetType().GetProperty("BiometricSample").SetValue(response, sample);
        // The response is built field by field, then encoded and read back into a fresh instance
        // to show every field survives.
        var encoded = (byte[])response.GetType().GetMethod("Serialize").Invoke(response, null);

        var decoded = Activator.CreateInstance(response.GetType());
        Assert.True((bool)decoded.GetType().GetMethod("Deserialize").Invoke(decoded, new object[] { encoded }));
        Assert.Equal("id-1", decoded.GetType().GetProperty("RequestId").GetValue(decoded));
        // Return and BiometricSample come back as the same types that were set, so the property
        // getters of ret and sample can be applied to the decoded objects.
        Assert.Equal(1, ret.GetType().GetProperty("ReturnValue").GetValue(decoded.GetType().GetProperty("Return").GetValue(decoded)));
        Assert.Equal(new byte[] { 9, 8, 7 }, sample.GetType().GetProperty("Data").GetValue(decoded.GetType().GetProperty("BiometricSample").GetValue(decoded)));
        // A sequence whose one-byte content is not a whole element makes Deserialize return false
        // instead of throwing.
        Assert.False((bool)decoded.GetType().GetMethod("Deserialize").Invoke(decoded, new object[] { new byte[] { 0x30, 0x01, 0x02 } }));
    }

    [Fact]
    public void DiagnosticMaskGivesEachMessageInOrder()
    {
        // Three bits set; their messages come out joined in the order of the bits from low to
        // high, and a zero mask gives an empty string.
        Assert.Equal(DiagnosticStrings.ScannerSurfaceNotNormalDiagMessString + DiagnosticStrings.FingerOutOfRegionLeftDiagMessString + DiagnosticStrings.TooNarrowRollDiagMessString,
            CaptureGlobals.GetDiagStringsFromDiagMask(0x1 | 0x20 | 0x80000));
        Assert.Equal("", CaptureGlobals.GetDiagStringsFromDiagMask(0));
    }

    [Fact]
    public void QualityOfAPrintIsAClassAndOfABlankImageAFailure()
    {
        var print = new byte[64 * 64];
        // Alternating stripes of 40 and 210 that move one step per row give the image ridge-like
        // contrast, so it scores a class from 1 to 5.
        for (int i = 0; i < print.Length; i++) print[i] = (byte)((i / 3 + i / 64) % 2 == 0 ? 40 : 210);
        Assert.InRange(zalte::ZalteRo.CaptureUtils.GetNFIQQuality(print, 64, 64), 1, 5);
        // An all-zero image has no ridges to score and gets 255.
        Assert.Equal(255, zalte::ZalteRo.CaptureUtils.GetNFIQQuality(new byte[64 * 64], 64, 64));
    }

    [Fact]
    public void ServiceLogsAreCreatedWhenMissingAndKeepEveryEntry()
    {
        var logs = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Logs");
        // The Logs folder is removed first, so the first ApplicationLogging has to create it.
        System.IO.Directory.Delete(logs, true);
        var service = new zalte::ZalteRo.ApplicationLogging();
        service.AddErrorLog("first entry");
        // dispose ends the first instance before the second opens the same file, whose entries
        // must be added after the first one rather than replace it.
        service.dispose();
        service = new zalte::ZalteRo.ApplicationLogging();
        service.AddErrorLog("second entry");
        service.AddErrorLog("third entry");
        service.dispose();
        var errors = System.IO.File.ReadAllText(System.IO.Path.Combine(logs, "ServiceErrorLogFile.txt"));
        // The file text is passed as the failure message, showing which entries are missing.
        Assert.True(new[] { "first", "second", "third" }.All(e => errors.Contains(e + " entry")), errors);
    }

    [Fact]
    public void UserFeedbackMessagesUseTheProtocolsAttributeNames()
    {
        var file = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "UserFeedbackRequest.xml");
        // Both the ZalteRo and the MelvoTra xmlClintOpr write the same file, and each must give
        // the same messages.
        foreach (Action<string> write in new Action<string>[] { new zalte::ZalteRo.xmlClintOpr().DeviceUserFeedbackEventRequest, new xmlClintOpr().DeviceUserFeedbackEventRequest })
        {
            write("id-1");
            var messages = System.Xml.Linq.XElement.Load(file).Element("UserFeedback").Elements("Message").ToList();
            // Message order is fixed, and only two of the four messages carry a biometricPosition
            // attribute, 6 and 7.
            Assert.Equal(new[] { "MoveLeft", "PresentBiometric", "PressHarder", "PressLighter" }, messages.Select(m => (string)m.Attribute("action")));
            Assert.Equal(new[] { "6", "7" }, messages.Select(m => (string)m.Attribute("biometricPosition")).Where(p => p != null));
        }
        System.IO.File.Delete(file);
    }

    [Fact]
    public void DeviceNamesComeFromTheDeviceId()
    {
        var name = zalteRo.GetType("ZalteRo.GBMSAPI_Util").GetMethod("GBMSAPI_GetDevNameFromDevID");
        Assert.Equal("MultiScan500", name.Invoke(null, new object[] { (byte)2 }));
        // An id with no known name falls back to "Unknown device" followed by the id.
        Assert.Equal("Unknown device 99", name.Invoke(null, new object[] { (byte)99 }));
    }
}
