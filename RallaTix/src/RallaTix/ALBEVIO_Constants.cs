/*
 * Native minutiae size limit and return codes shared by the ALBEVIO wrapper.
 */
namespace RallaTix
{
    public class ALBEVIO_Constants
    {
        public const int ALBEVIO_MAX_MINUTIAE = 1000;

        public const int ALBEVIO_NO_ERROR = 0;
        public const int ALBEVIO_EMPTY_IMG = 1;
        public const int ALBEVIO_TOO_FEW_MINUTIAE = 2;
    }
}
