using System.IO.MemoryMappedFiles;

namespace ASCOM.QUANETIX
{
    /// <summary>
    /// The shared memory through which the CFW9 filter wheel driver asks the camera to move
    /// the wheel: four 32-bit ints, [0] = 1 while a move waits, [1] = the position, [2] and [3]
    /// spare.
    /// </summary>
    public class FilterShareMem
    {
        public const string MapName = "QUANETIX-CFW9";
        private MemoryMappedFile map;
        private MemoryMappedViewAccessor view;

        public void init_filter()
        {
            map = MemoryMappedFile.CreateOrOpen(MapName, 4 * sizeof(int));
            view = map.CreateViewAccessor();
        }

        public void get_filter_color(ref int[] color)
        {
            view.ReadArray(0, color, 0, 4);
        }

        public void set_filter_flag()
        {
            view.Write(0, 0);
        }

        public void close_filter()
        {
            view.Dispose();
            map.Dispose();
        }
    }
}
