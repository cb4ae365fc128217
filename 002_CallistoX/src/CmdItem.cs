/*
 * Pairs one Cmd with the AdminLevel that CmdLevelManager keeps, loads and saves.
 */
using System.Windows.Forms;
using ICallisto;

namespace CallistoX
{
    class CmdItem
    {
        public Cmd Name { get; set; }
        public AdminLevel Level { get; set; }
    }
}
