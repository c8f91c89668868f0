// Stand-in for the GBFINIMG .NET wrapper (finger segmentation): finds the prints in the frame it is given. Dark pixels
// (below 128) are projected on the columns; each run of columns holding print is one finger, bounded by the rows its
// print spans. Fingers of a slap get their ISO positions from left to right; a lone flat finger gets none (0).
using System.Collections.Generic;

namespace GBFINIMG_NET_WRAPPER
{
    public static class NW_GBFINIMG_IMAGE_TYPES
    {
        public const uint NW_GBFINIMG_INPUT_IMAGE_TYPE_LEFT_HAND_4 = 1;
        public const uint NW_GBFINIMG_INPUT_IMAGE_TYPE_RIGHT_HAND_4 = 2;
        public const uint NW_GBFINIMG_INPUT_IMAGE_TYPE_THUMBS_2 = 3;
        public const uint NW_GBFINIMG_INPUT_IMAGE_TYPE_SINGLE_FINGER_FLAT = 4;
        public const uint NW_GBFINIMG_INPUT_IMAGE_TYPE_LEFT_HAND_WRITER_PALM = 5;
    }

    public static class NW_GBFINIMG_SEGMENTATION_OPTIONS
    {
        public const uint NW_GBFINIMG_FAST_PROCESSING_PRELIMINARY_SEGMENT_DATA = 1;
    }

    public class NW_GBFINIMG_SEGMENT_IMAGE_EXTERNAL_INFO { }

    public class NW_GBFINIMG_SEGMENT_IMAGE_DESCRIPTOR
    {
        public uint FingerID;
        public int SegBoundingBoxL, SegBoundingBoxR, SegBoundingBoxT, SegBoundingBoxB;
        public int SegQuality;
    }

    public class NW_GBFINIMG_DIAGNOSTIC
    {
        public bool NW_GBFINIMG_NET_WRAPPER_NO_DIAG;
        public bool NW_GBFINIMG_SEGMENTATION_FAIL_INCOMPLETE_SLAP;
    }

    public class NW_GBFINIMG_OutputData
    {
        public NW_GBFINIMG_DIAGNOSTIC Diag = new NW_GBFINIMG_DIAGNOSTIC();
        public List<NW_GBFINIMG_SEGMENT_IMAGE_DESCRIPTOR> Segment_List = new List<NW_GBFINIMG_SEGMENT_IMAGE_DESCRIPTOR>();
    }

    public class NW_GBFINIMG_InputData
    {
        public byte[] Image;
        public uint Width, Height, ImageType, Options;

        public NW_GBFINIMG_InputData(byte[] image, uint width, uint height, uint imageType, List<NW_GBFINIMG_SEGMENT_IMAGE_EXTERNAL_INFO> externalInfo,
            uint options, uint outputWidth, uint outputHeight)
        {
            Image = image;
            Width = width;
            Height = height;
            ImageType = imageType;
            Options = options;
        }
    }

    public class NW_GBFINIMG_ProcessImage
    {
        public NW_GBFINIMG_OutputData OutputAfterProcess = new NW_GBFINIMG_OutputData();

        /// <summary>
        /// This stub ignores Options and the constructor's externalInfo, outputWidth and
        /// outputHeight. It only projects dark pixels onto columns, so fingers that share any
        /// column merge into one segment, unlike a real segmenter, which tells touching fingers
        /// apart from the print itself.
        /// </summary>
        public NW_GBFINIMG_ProcessImage(NW_GBFINIMG_InputData input)
        {
            int w = (int)input.Width, h = (int)input.Height;
            var dark = new int[w];
            for (int y = 0; y < h; y++)
                for (int x = 0; x < w; x++)
                    if (input.Image[y * w + x] < 128) dark[x]++;
            var segments = OutputAfterProcess.Segment_List;
            for (int x = 0; x < w; x++)
            {
                if (dark[x] == 0) continue;
                int l = x, count = 0;
                while (x < w && dark[x] > 0) count += dark[x++];
                int t = h, b = 0;
                for (int y = 0; y < h; y++)
                    for (int c = l; c < x; c++)
                        if (input.Image[y * w + c] < 128) { if (y < t) t = y; b = y + 1; }
                segments.Add(new NW_GBFINIMG_SEGMENT_IMAGE_DESCRIPTOR
                { SegBoundingBoxL = l, SegBoundingBoxR = x, SegBoundingBoxT = t, SegBoundingBoxB = b, SegQuality = 100 * count / ((x - l) * (b - t)) });
            }
            uint[] positions = input.ImageType == NW_GBFINIMG_IMAGE_TYPES.NW_GBFINIMG_INPUT_IMAGE_TYPE_LEFT_HAND_4 ? new uint[] { 10, 9, 8, 7 }
                : input.ImageType == NW_GBFINIMG_IMAGE_TYPES.NW_GBFINIMG_INPUT_IMAGE_TYPE_RIGHT_HAND_4 ? new uint[] { 2, 3, 4, 5 }
                : input.ImageType == NW_GBFINIMG_IMAGE_TYPES.NW_GBFINIMG_INPUT_IMAGE_TYPE_THUMBS_2 ? new uint[] { 6, 1 } : new uint[] { 0 };
            if (segments.Count == positions.Length)
                for (int i = 0; i < segments.Count; i++)
                    segments[i].FingerID = positions[i];
            OutputAfterProcess.Diag.NW_GBFINIMG_NET_WRAPPER_NO_DIAG = segments.Count == positions.Length;
            OutputAfterProcess.Diag.NW_GBFINIMG_SEGMENTATION_FAIL_INCOMPLETE_SLAP = segments.Count > 0 && segments.Count < positions.Length;
        }
    }
}
