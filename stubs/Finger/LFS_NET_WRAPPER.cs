// Stand-in for the LFS .NET wrapper (outside code): the minutia record that 006's quality wrapper builds.
namespace LFS_NET_WRAPPER
{
    public class NW_LFS_MINUTIA
    {
        public int X, Y, Direction, Type;
        public double Reliability;

        public NW_LFS_MINUTIA(int x, int y, int direction, double reliability, int type)
        {
            X = x; Y = y; Direction = direction; Reliability = reliability; Type = type;
        }
    }
}
