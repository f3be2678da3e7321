/*
 * Part of the phone stand-in: reads the surroundings file and puts what it names in range of the
 * radio stand-in.
 *   # comment
 *   bluetooth off                        the radio starts switched off
 *   device <guid> <name> <hex>           a sensor device in range and the manufacturer data it
 *                                        advertises (7700, then 3 bytes a slot)
 *   log <guid> <slot> <hex> <hex> ...    16-byte history records that device keeps for that slot,
 *                                        oldest first, at addresses 0, 1, 2 ...
 */
using System;
using System.Linq;
using Plugin.BLE;

namespace GarreTro.Host
{
    public static class Surroundings
    {
        public static void Apply(string text, Radio radio)
        {
            radio.InRange.Clear();
            radio.Switch(true);
            var lines = text.Split('\n').Select(x => x.Trim()).Where(x => x.Length > 0 && !x.StartsWith("#"));
            foreach (var line in lines)
            {
                var words = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
                if (words[0] == "bluetooth" && words.Length == 2)
                    radio.Switch(words[1] != "off");
                else if (words[0] == "device" && words.Length == 4)
                    radio.InRange.Add(new SensorDevice(Guid.Parse(words[1]), words[2], Convert.FromHexString(words[3])));
                else if (words[0] == "log" && words.Length >= 3)
                {
                    var device = radio.InRange.OfType<SensorDevice>().Single(x => x.Id == Guid.Parse(words[1]));
                    device.Logs[int.Parse(words[2])] = words.Skip(3).Select(Convert.FromHexString).ToList();
                }
                else
                    throw new FormatException("Surroundings line not understood: " + line);
            }
        }
    }
}
