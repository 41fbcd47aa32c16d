/*
 * Holds the ten ComputerIdItem components of a machine ID, each created once in the constructor
 * and exposed through a read-only property. The references never change, so ComputerId fills,
 * parses and compares the items in place. The constructor is internal, so only code in this
 * assembly, such as ComputerId's constructors, can create instances.
 */
namespace ZenriVel.DotNetShared.Activation
{
    [System.Reflection.Obfuscation(Exclude = false, Feature = "preset(maximum)")]
    public class ComputerIdBase
    {
        private readonly ComputerIdItem _bios;
        private readonly ComputerIdItem _cd;
        private readonly ComputerIdItem _cpu;
        private readonly ComputerIdItem _graphics;
        private readonly ComputerIdItem _hardDrive;
        private readonly ComputerIdItem _ide;
        private readonly ComputerIdItem _macAddr;
        private readonly ComputerIdItem _os;
        private readonly ComputerIdItem _scsi;
        private readonly ComputerIdItem _sound;

        internal ComputerIdBase()
        {
            // Every ComputerId constructor runs this first, so all ten items exist before any
            // Record, FromString or FromRawBits call; only the MAC item gets true as its third
            // argument.
            _bios = new ComputerIdItem(6, 0, false);
            _cd = new ComputerIdItem(7, 0, false);
            _cpu = new ComputerIdItem(3, 2, false);
            _graphics = new ComputerIdItem(5, 1, false);
            _hardDrive = new ComputerIdItem(10, 1, false);
            _ide = new ComputerIdItem(4, 0, false);
            _macAddr = new ComputerIdItem(10, 2, true);
            _os = new ComputerIdItem(3, 1, false);
            _scsi = new ComputerIdItem(5, 0, false);
            _sound = new ComputerIdItem(5, 0, false);
        }

        public ComputerIdItem BIOS => _bios;
        public ComputerIdItem CD => _cd;
        public ComputerIdItem CPU => _cpu;
        public ComputerIdItem Graphics => _graphics;
        public ComputerIdItem HardDrive=> _hardDrive;
        public ComputerIdItem IDE => _ide;
        public ComputerIdItem MacAddr => _macAddr;
        public ComputerIdItem OS => _os;
        public ComputerIdItem SCSI => _scsi;
        public ComputerIdItem Sound => _sound;
    }
}
