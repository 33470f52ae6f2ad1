/*
 * Acts as the host for both add-ins and needs one file path, exiting with 2 otherwise. Two units
 * on one socket go online, take PEQ, gain, memory and group changes, and are saved to the path.
 * The file is then loaded into a new app and printed back. Last, the Helix add-in connects to a
 * comms manager and the reported errors are listed.
 */
using System;
using System.IO;
using EthernetCommsAddIn;
using KTMidas;
using KT_HelixSerialAddIn;
using RallaRen;
using RallaRen.Group;
using RallaRen.Unit;

namespace KTAddInsExample
{
    /// <summary>
    /// Plays the host's part for both add-ins with the stand-ins in stubs/: a document with two
    /// DN9848 units on the Ethernet stand-in, saved and loaded back, and the Helix add-in
    /// connected to a comms manager.
    /// </summary>
    static class Program
    {
        static int Main(string[] args)
        {
            if (args.Length != 1)
            {
                Console.WriteLine("usage: KTAddInsExample <document.xml>");
                return 2;
            }

            // The app[1] and app[2] lookups below assume the document numbers the two units made
            // in the loop as 1 and 2.
            var app = new CKT_DN9848App();
            var doc = new CKT_HostDocument();
            app.OnDN9848DeviceAdded += () => Console.WriteLine("unit added");
            var socket = new CKT_Socket();
            for (int i = 0; i < 2; i++)
            {
                IKT_DN9848Unit unit = app.CreateUnit(doc);
                // The handler captures the loop's own unit variable, a new one on each pass, so
                // each unit's events print that unit's number.
                unit.OnDeviceStatusChanged += status => Console.WriteLine("unit " + unit.UnitNumber + " is " + status);
                unit.OnInputChannelGainDelayChanged += (chan, gain, delay, gc, dc) =>
                    Console.WriteLine("unit " + unit.UnitNumber + " input " + chan + " gain " + gain + " dB");
                unit.UnitName = "Unit " + unit.UnitNumber;
                unit.CommsDevice = socket;
                Console.WriteLine("unit " + unit.UnitNumber + " online: " + unit.GoOnline(KT_SynchroniseOption.ID_SETALL));
            }

            IKT_DN9848Unit first = app[1], second = app[2];
            first.get_InputChannel(0).Gain = 6.0f;
            var peq = first.get_OutputChannel(0).PEQFilters;
            // It is subscribed before the two set calls below, so both band 2 changes are printed.
            peq.OnChanged += (chan, band, level, lc, freq, fc, bq, bqc, shelf) =>
                Console.WriteLine("output " + chan + " PEQ " + band + ": " + level + " dB at " + Math.Round(freq) + " Hz");
            peq.set_Frequency(2, 1000);
            peq.set_Level(2, -4.5f);
            // Memory 0 takes the working settings with input A at 6 dB. The gain is then zeroed
            // and memory 0 recalled, so the printed line shows whether the recall brings 6 dB
            // back.
            first.CopyWorkingToMemory(0);
            first.get_InputChannel(0).Gain = 0.0f;
            first.CopyMemoryToWorking(0);
            Console.WriteLine("memory " + first[0].MemoryNumberString + " recalled: input A gain " + first.get_InputChannel(0).Gain + " dB");

            var group = (IKT_OutputGroup)app.CreateGroup(enGroupType.Output);
            group.Name = "MAINS";
            // Only the PEQ section is grouped. The 2000 Hz set on unit 1's channel is then read
            // from unit 2's channel to show whether it was passed on.
            group.Sections = (byte)OUTPUT_GROUP_SECTIONS_ID.PEQ;
            group.AddItem(first.get_OutputChannel(0));
            group.AddItem(second.get_OutputChannel(0));
            peq.set_Frequency(2, 2000);
            Console.WriteLine("grouped: unit 2 output 0 PEQ 2 at " + Math.Round(second.get_OutputChannel(0).PEQFilters.get_Frequency(2)) + " Hz");

            File.WriteAllText(args[0], HostDocumentXml.Save(app));
            Console.WriteLine("saved " + args[0]);
            foreach (IKT_DN9848Unit unit in app.Units)
            {
                unit.GoOffline();
            }
            app.Dispose();

            var loaded = new CKT_DN9848App();
            // It is subscribed before Load, so the MAINS group read from the file is reported.
            loaded.OnDN9848GroupLoaded += (type, g) => Console.WriteLine("group loaded: " + g.Name + " (" + type + ")");
            HostDocumentXml.Load(loaded, new CKT_HostDocument(), File.ReadAllText(args[0]));
            foreach (IKT_DN9848Unit unit in loaded.Units)
            {
                Console.WriteLine("read back unit " + unit.UnitNumber + " \"" + unit.UnitName + "\", input A gain " + unit.get_InputChannel(0).Gain + " dB");
            }
            // The cast holds because the only group saved is an output group.
            foreach (IKT_Group g in loaded.GroupDetails(loaded[1].get_OutputChannel(0).ID))
            {
                Console.WriteLine("read back group " + g.Name + " with " + ((IKT_OutputGroup)g).Items.Length + " channels");
            }
            loaded.Dispose();

            var manager = new CKT_CommsManager();
            // The comms manager is set before Connect, and the loop then lists the device types
            // Connect registered; the cast expects each to be a CKT_SerialCommsDeviceTypeBase2.
            var helix = new CKT_HelixSerialAddIn { theCommsManager = manager };
            helix.Connect();
            foreach (IKT_CommsDeviceType2 type in manager.DeviceTypes)
            {
                Console.WriteLine("device type registered: " + ((CKT_SerialCommsDeviceTypeBase2)type).CommsDeviceTypeName);
            }
            helix.Disconnect();

            // Errors is read from the class itself, so it counts what every part of the run
            // reported; the exit code stays 0 whatever it holds.
            Console.WriteLine("errors reported: " + CKT_ErrorObject.Errors.Count);
            foreach (string error in CKT_ErrorObject.Errors)
            {
                Console.WriteLine("  " + error);
            }
            return 0;
        }
    }
}
