/*
 * Exercises the DN9848 application object through its public surface: creating, numbering and
 * removing units, pushing document-wide options down to units and channels, channel and unit
 * change events, memory copy, reset and byte-map save and load, channel groups that mirror edits
 * between members, XML document round trips, and range clamping. Each test builds its own
 * CKT_DN9848App, usually with a CKT_HostDocument, drives setters, and then checks both the stored
 * values and the events raised. The option change events are static on CKT_DN9848App, so the test
 * that uses them detaches its handlers before it finishes. Each test disposes the apps it creates.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml;
using KTMidas;
using RallaRen;
using RallaRen.Group;
using RallaRen.Unit;
using KTAddInsExample;
using Xunit;

namespace KTAddIns.Tests
{
    public class DN9848AppTests
    {
        /// <summary>
        /// Unit numbers are handed out from 1 in creation order. The indexer looks a unit up by
        /// that number, not by list position. Two units created on one document still leave a
        /// single group manager in it.
        /// </summary>
        [Fact]
        public void UnitsAreCreatedNumberedFoundAndRemoved()
        {
            var doc = new CKT_HostDocument();
            var app = new CKT_DN9848App();
            int added = 0, removed = 0;
            // The counters confirm that each CreateUnit and each RemoveUnit raises its event once,
            // giving two adds and one removal.
            app.OnDN9848DeviceAdded += () => added++;
            app.OnDN9848DeviceRemoved += () => removed++;
            IKT_DN9848Unit first = app.CreateUnit(doc), second = app.CreateUnit(doc);
            Assert.Equal(new short[] { 1, 2 }, new[] { first.UnitNumber, second.UnitNumber });
            Assert.Same(second, app[2]);
            Assert.Single(doc.GroupManagers);
            app.RemoveUnit(first);
            Assert.Equal(new object[] { second }, app.Units.Cast<object>());
            Assert.Equal(2, added);
            Assert.Equal(1, removed);
            // Number 1 is free again after RemoveUnit, and the new unit takes it rather than 3, so
            // freed numbers are reused before new ones are issued.
            Assert.Equal(1, app.CreateUnit(doc).UnitNumber);
            app.Dispose();
        }

        /// <summary>
        /// DefaultUnitTemperature is pushed to the unit and to its input and output channels.
        /// Setting DelayOption or PEQBandwidthQOption twice to the same value raises the matching
        /// static event once, so these events fire only on an actual change.
        /// </summary>
        [Fact]
        public void DocumentOptionsReachUnitsAndRaiseOnlyOnChange()
        {
            var app = new CKT_DN9848App();
            var unit = app.CreateUnit(new CKT_HostDocument());
            var temperatures = new List<int>();
            var delays = new List<DELAYDISPLAY_ID>();
            var peqs = new List<PEQDISPLAY_ID>();
            // These events are static, so the handlers are removed in the finally block; left
            // attached, they would go on receiving values raised by other apps.
            CKT_DN9848App.OnDefaultTemperatureChanged += temperatures.Add;
            CKT_DN9848App.OnDelayDisplayChanged += delays.Add;
            CKT_DN9848App.OnBandwidthQDisplayChanged += peqs.Add;
            try
            {
                app.DefaultUnitTemperature = 30;
                Assert.Equal(30, unit.Temperature);
                Assert.Equal(30, unit.get_InputChannel(3).Temperature);
                Assert.Equal(30, unit.get_OutputChannel(7).Temperature);
                app.DelayOption = DELAYDISPLAY_ID.METRIC;
                // The repeated assignment must not raise a second event; the arrays checked below
                // each hold a single entry.
                app.DelayOption = DELAYDISPLAY_ID.METRIC;
                app.PEQBandwidthQOption = PEQDISPLAY_ID.Q;
                app.PEQBandwidthQOption = PEQDISPLAY_ID.Q;
                Assert.Equal(new[] { DELAYDISPLAY_ID.METRIC }, delays.ToArray());
                Assert.Equal(new[] { PEQDISPLAY_ID.Q }, peqs.ToArray());
                // This checks only that 30 was among the reported temperatures, not how many times
                // the temperature event fired.
                Assert.Contains(30, temperatures);
            }
            finally
            {
                // Puts the options back to their defaults while the handlers are still attached,
                // so these resets are also reported to the lists, which are no longer checked.
                app.DefaultUnitTemperature = CKT_DN9848Constants.DEFAULT_UNIT_TEMPERATURE;
                app.DelayOption = DELAYDISPLAY_ID.TIME;
                app.PEQBandwidthQOption = PEQDISPLAY_ID.BANDWIDTH;
                CKT_DN9848App.OnDefaultTemperatureChanged -= temperatures.Add;
                CKT_DN9848App.OnDelayDisplayChanged -= delays.Add;
                CKT_DN9848App.OnBandwidthQDisplayChanged -= peqs.Add;
                app.Dispose();
            }
        }

        /// <summary>
        /// Each input setter raises its own event. Name and mute report the channel and the new
        /// value, gain and delay share one gain/delay event, a PEQ band change reports the band
        /// index, and a compressor change runs the compressor handler.
        /// </summary>
        [Fact]
        public void InputChannelChangesRaiseTheirEvents()
        {
            var app = new CKT_DN9848App();
            var unit = app.CreateUnit(new CKT_HostDocument());
            var input = unit.get_InputChannel(1);
            var seen = new List<string>();
            unit.OnInputChannelNameChanged += (c, n) => seen.Add("name " + c + " " + n);
            unit.OnInputChannelGainDelayChanged += (c, g, d, gc, dc) => seen.Add("gain/delay " + c);
            unit.OnInputChannelMuteChanged += (c, m) => seen.Add("mute " + c + " " + m);
            input.PEQFilters.OnChanged += (c, n, l, lc, f, fc, b, bc, s) => seen.Add("peq " + n);
            input.Compressor.OnCompressorChanged += (c, t, tc, a, ac, r, rc, ra, rac, k, i) => { seen.Add("compressor"); return true; };
            input.Name = "Kick";
            input.Gain = -20f;
            input.Delay = 10;
            // Mute is toggled rather than set, so the change is real whatever the starting state;
            // exactly one mute event is then expected.
            input.Mute = !input.Mute;
            input.PEQFilters.set_Level(11, -6.0f);
            input.PEQFilters.set_Frequency(11, 100);
            input.PEQFilters.set_ShelfType(11, PEQFilterShelfType.Shelf_12dB);
            input.Compressor.Threshold = 5;
            Assert.Equal("Kick", input.Name);
            // A gain of -20 lands on click 201 of the channel's gain scale.
            Assert.Equal(201, input.GainClick);
            Assert.Equal(10f, input.Delay, 1);
            Assert.Equal(-6.0f, input.PEQFilters.get_Level(11), 1);
            Assert.Equal(100f, input.PEQFilters.get_Frequency(11), 0);
            Assert.Equal(PEQFilterShelfType.Shelf_12dB, input.PEQFilters.get_ShelfType(11));
            Assert.Equal(5f, input.Compressor.Threshold, 1);
            Assert.Contains("name 1 Kick", seen);
            Assert.Contains("gain/delay 1", seen);
            Assert.Contains("peq 11", seen);
            Assert.Contains("compressor", seen);
            Assert.Single(seen, s => s.StartsWith("mute 1"));
            app.Dispose();
        }
    
        /// <summary>
        /// The exact event list shows that Level and Delay each raise their own level/delay event,
        /// and that the limiter event carries the threshold in clicks, 29 for -63. It also shows
        /// that the filter, all-pass, phase, PEQ and compressor changes raise none of the unit
        /// events subscribed here.
        /// </summary>
        [Fact]
        public void OutputChannelChangesRaiseTheirEvents()
        {
            var app = new CKT_DN9848App();
            var unit = app.CreateUnit(new CKT_HostDocument());
            var output = unit.get_OutputChannel(7);
            var seen = new List<string>();
            unit.OnOutputChannelNameChanged += (c, n) => seen.Add("name " + c + " " + n);
            unit.OnOutputChannelLevelDelayChanged += (c, l, d, lc, dc) => seen.Add("level/delay " + c);
            unit.OnOutputChannelMuteChanged += (c, m) => seen.Add("mute " + c);
            unit.OnOutputChannelInvertPhaseChanged += (c, i) => seen.Add("invert " + c + " " + i);
            unit.OnOutputRoutingChanged += (c, a, b, cc, d, r1, r2, r3, r4) => seen.Add("routing " + c);
            output.Limiter.OnLimiterChanged += (c, t, tc, r, rc, k, b) => { seen.Add("limiter " + tc); return true; };
            output.Name = "Sub";
            output.Level = -30f;
            output.Delay = 2.0f;
            output.Mute = !output.Mute;
            output.InvertPhase = true;
            // Sets routing index 1 to 0.0; the routing event then reports the output channel
            // number 7, not the routing index.
            output.set_Routing(1, 0.0f);
            output.HPF.Type = enHPFType.Butterworth;
            output.HPF.Frequency = 100;
            output.LPF.Type = enLPFType.LinkwitzReily;
            output.LPF.Frequency = 5000;
            output.AllPassFilter.Enabled = enAllPassEnabled.Second;
            output.Phase.Angle = 90;
            output.PEQFilters.set_Level(5, 3.0f);
            output.Compressor.Threshold = 5;
            output.Limiter.Threshold = -63f;
            Assert.Equal(new object[] { "Sub", 2.0f, true, 0.0f, enHPFType.Butterworth, enLPFType.LinkwitzReily, enAllPassEnabled.Second, (short)90, 3.0f },
                new object[] { output.Name, output.Delay, output.InvertPhase, output.get_Routing(1), output.HPF.Type, output.LPF.Type,
                    output.AllPassFilter.Enabled, output.Phase.Angle, output.PEQFilters.get_Level(5) });
            Assert.Equal(100f, output.HPF.Frequency, 0);
            // The LPF frequency is only expected to land near 5000, so it is checked within a band
            // around it rather than for an exact value.
            Assert.InRange(output.LPF.Frequency, 4800f, 5200f);
            Assert.Equal(5f, output.Compressor.Threshold, 1);
            // A level of -30 reads back as click 101.
            Assert.Equal(101, output.LevelClick);
            Assert.Equal(new[] { "name 7 Sub", "level/delay 7", "level/delay 7", "mute 7", "invert 7 True", "routing 7", "limiter 29" }, seen.ToArray());
            // The phase handler is attached only after the exact list check, so the angle set
            // earlier is not in that list. The event raised by change_Angle must carry the same
            // click value that Angle_Clicks reads afterwards.
            output.Phase.OnPhaseChanged += (c, a, ac, r) => { seen.Add("phase " + ac); return true; };
            output.Phase.change_Angle(2);
            Assert.Equal("phase " + output.Phase.Angle_Clicks, seen.Last());
            app.Dispose();
        }

        /// <summary>
        /// Covers unit-level settings. A name change marks the unit dirty and is seen by its
        /// channels, the unit number steps up and back, and temperature reaches the channels. Locks
        /// set after BackupFlags are undone by RestoreFlags, MuteAll leaves a fully locked unit
        /// alone, and AllUnitsOnline(false) takes the units offline.
        /// </summary>
        [Fact]
        public void UnitSettingsNumbersLocksAndMutes()
        {
            var doc = new CKT_HostDocument();
            var app = new CKT_DN9848App();
            IKT_DN9848Unit first = app.CreateUnit(doc), second = app.CreateUnit(doc);
            var locks = new List<string>();
            second.OnLockFlagsChanged += (l, p) => locks.Add(l + " " + p);
            // The flag is cleared first, so the assert below proves it was the UnitName change
            // that set it, not the unit's creation.
            second.IsDirty = false;
            second.UnitName = "Stage Left";
            Assert.True(second.IsDirty);
            Assert.Equal("Stage Left", second.get_OutputChannel(7).UnitName);
            second.NextUnitNumber();
            Assert.Equal(3, second.UnitNumber);
            second.PreviousUnitNumber();
            Assert.Equal(2, second.UnitNumber);
            second.Temperature = 35;
            Assert.Equal(35, second.get_OutputChannel(0).Temperature);
            second.PanelLockPassword = "SECRET";
            // BackupFlags records the lock state before set_Locks changes it. The two lock events
            // then show FullLock with system protect on, and after RestoreFlags, Unlocked with
            // system protect off.
            second.BackupFlags();
            second.set_Locks(enPanelLock.FullLock, true);
            Assert.Equal(enPanelLock.FullLock, second.get_InputChannel(0).PanelLock);
            Assert.True(second.get_OutputChannel(0).SystemProtect);
            second.RestoreFlags();
            Assert.Equal(new[] { "FullLock True", "Unlocked False" }, locks.ToArray());
            // Restoring the flags leaves the unit name and the password as they were and only
            // reverts the lock.
            Assert.Equal(new object[] { "Stage Left", "SECRET", enPanelLock.Unlocked }, new object[] { second.UnitName, second.PanelLockPassword, second.PanelLock });
            app.MuteAll(false);
            Assert.False(first.get_OutputChannel(0).Mute || second.get_OutputChannel(7).Mute);
            // FullLock again, this time with system protect off. That unit's channel 7 then stays
            // unmuted while MuteAll(true) mutes the first unit.
            second.set_Locks(enPanelLock.FullLock, false);
            app.MuteAll(true);
            Assert.True(first.get_OutputChannel(0).Mute);
            Assert.False(second.get_OutputChannel(7).Mute);
            app.AllUnitsOnline(false);
            Assert.Equal(eDeviceStatus.Offline, second.Status);
            app.Dispose();
        }

        /// <summary>
        /// Covers memories: copying between the working memory and slot 2, the full name list,
        /// saving the working memory to a byte map and loading it into another unit, saving two
        /// memories back to back, and resets by memory type.
        /// </summary>
        [Fact]
        public void MemoriesCopyResetAndSaveTheMap()
        {
            var app = new CKT_DN9848App();
            var unit = app.CreateUnit(new CKT_HostDocument());
            unit.get_InputChannel(0).Gain = 4.0f;
            Assert.True(unit.CopyWorkingToMemory(2));
            unit.get_InputChannel(0).Gain = 0.0f;
            Assert.True(unit.CopyMemoryToWorking(2));
            Assert.Equal(4.0f, unit.get_InputChannel(0).Gain, 1);
            unit[2].MemoryName = "Show";
            unit[36].MemoryName = "Last";
            // The name list is offset by one from the memory indexes: memory 2 appears at position
            // 3 and memory 36 at position 37, out of 38 entries.
            var names = unit.ALLMemoryNames();
            Assert.Equal(38, names.Length);
            Assert.EndsWith("Show", names[3]);
            Assert.EndsWith("Last", names[37]);
            // 898 bytes hold one saved memory. Two memories fill a buffer twice that size, and the
            // second one starts at index 898.
            var map = new byte[898];
            int index = 0;
            Assert.True(unit.Save(ref index, map));
            var other = app.CreateUnit(new CKT_HostDocument());
            index = 0;
            Assert.True(other.Load(ref index, map));
            Assert.Equal(4.0f, other.get_InputChannel(0).Gain, 1);
            var two = new byte[2 * 898];
            index = 0;
            // Each SaveMemory moves index on past what it wrote, so memory 36 follows memory 2 in
            // the buffer and is what LoadMemory finds at 898.
            Assert.True(unit[2].SaveMemory(ref index, two) && unit[36].SaveMemory(ref index, two));
            index = 898;
            Assert.True(unit[1].LoadMemory(ref index, two));
            // The comparison skips the first raw byte, so memory 1 must match memory 36 in
            // everything except that byte.
            Assert.Equal(unit[36].RawMemory.Skip(1), unit[1].RawMemory.Skip(1));
            // A 10-byte buffer cannot take a whole memory, and SaveMemory reports failure.
            Assert.False(unit[1].SaveMemory(ref index, new byte[10]));
            Assert.True(unit.ResetMemory(enMemoryType.User, 2));
            // The reset user memory matches memory 0, again ignoring the first byte.
            Assert.Equal(unit[0].RawMemory.Skip(1), unit[2].RawMemory.Skip(1));
            unit[36].MemoryName = "Last";
            Assert.True(unit.ResetAllMemoriesInType(enMemoryType.System));
            Assert.NotEqual("Last", unit[36].MemoryName);
            Assert.False(unit.ResetMemory(enMemoryType.Preset, 0));
            app.Dispose();
        }

        /// <summary>
        /// Group members mirror edits to each other only for the sections the group carries: the
        /// output group links FILTER and PEQ, and the input group links only PEQ. Channels outside
        /// a group keep their values, and once a channel is removed, or its group deleted, it stops
        /// following.
        /// </summary>
        [Fact]
        public void GroupedChangesReachTheOtherMembersOnly()
        {
            var doc = new CKT_HostDocument();
            var app = new CKT_DN9848App();
            IKT_DN9848Unit first = app.CreateUnit(doc), second = app.CreateUnit(doc);
            var outputs = (IKT_OutputGroup)app.CreateGroup(enGroupType.Output);
            outputs.Sections = (byte)(OUTPUT_GROUP_SECTIONS_ID.FILTER | OUTPUT_GROUP_SECTIONS_ID.PEQ);
            outputs.AddItem(first.get_OutputChannel(0));
            outputs.AddItem(second.get_OutputChannel(0));
            var inputs = (IKT_InputGroup)app.CreateGroup(enGroupType.Input);
            inputs.Sections = (byte)INPUT_GROUP_SECTIONS_ID.PEQ;
            inputs.AddItem(first.get_InputChannel(2));
            inputs.AddItem(second.get_InputChannel(3));
            Assert.Equal(2, outputs.Items.Length);
            // UnassignedItems lists only output channels not yet grouped: the grouped channel 0 is
            // absent, while channel 1 of the same unit is present.
            Assert.DoesNotContain(first.get_OutputChannel(0), outputs.UnassignedItems);
            Assert.Contains(first.get_OutputChannel(1), outputs.UnassignedItems);

            first.get_OutputChannel(0).PEQFilters.set_FrequencyClicks(2, 60);
            first.get_OutputChannel(0).HPF.Frequency_Clicks = 50;
            // This edit is made on the second input member and must reach the first, so mirroring
            // runs in both directions.
            second.get_InputChannel(3).PEQFilters.set_BandwidthQClicks(0, 10);
            Assert.Equal(60, second.get_OutputChannel(0).PEQFilters.get_FrequencyClicks(2));
            Assert.Equal(50, second.get_OutputChannel(0).HPF.Frequency_Clicks);
            Assert.Equal(10, first.get_InputChannel(2).PEQFilters.get_BandwidthQClicks(0));
            // The same band on channels outside the groups keeps its old value.
            Assert.NotEqual(60, first.get_OutputChannel(1).PEQFilters.get_FrequencyClicks(2));
            Assert.NotEqual(10, second.get_InputChannel(2).PEQFilters.get_BandwidthQClicks(0));

            Assert.Contains(outputs, app.GroupDetails(second.get_OutputChannel(0).ID));
            outputs.RemoveItem(second.get_OutputChannel(0));
            // Now out of the group, the second channel keeps 60 while the first moves to 70.
            first.get_OutputChannel(0).PEQFilters.set_FrequencyClicks(2, 70);
            Assert.Equal(60, second.get_OutputChannel(0).PEQFilters.get_FrequencyClicks(2));
            app.RemoveGroup(outputs);
            Assert.Empty(app.GroupDetails(first.get_OutputChannel(0).ID));
            // Shutdown also drops the remaining input group, so its channels no longer report any
            // group.
            app.Shutdown();
            Assert.Empty(app.GroupDetails(first.get_InputChannel(2).ID));
            app.Dispose();
        }

        /// <summary>
        /// Group lists skip members of the other channel kind. A relationship added straight
        /// through GroupManager puts an output channel into the input group and an input channel
        /// into the output group. Even so, Items and the per-section lists hold only the matching
        /// channels, in the order added, both before and after a removal.
        /// </summary>
        [Fact]
        public void GroupListsHoldOnlyTheirOwnChannels()
        {
            var doc = new CKT_HostDocument();
            var app = new CKT_DN9848App();
            IKT_DN9848Unit first = app.CreateUnit(doc), second = app.CreateUnit(doc);
            var inputs = (IKT_InputGroup)app.CreateGroup(enGroupType.Input);
            var outputs = (IKT_OutputGroup)app.CreateGroup(enGroupType.Output);
            // each group gets a member of the other kind between its two channels
            inputs.AddItem(first.get_InputChannel(1));
            outputs.AddItem(first.get_OutputChannel(1));
            app.GroupManager.AddRelationship(inputs.ID, first.get_OutputChannel(0).ID);
            app.GroupManager.AddRelationship(outputs.ID, first.get_InputChannel(0).ID);
            inputs.AddItem(second.get_InputChannel(1));
            outputs.AddItem(second.get_OutputChannel(1));
            var ins = new[] { first.get_InputChannel(1), second.get_InputChannel(1) };
            var outs = new[] { first.get_OutputChannel(1), second.get_OutputChannel(1) };
            Assert.Equal(ins, inputs.Items);
            Assert.Equal(ins.Select(c => c.PEQFilters), inputs.PEQs);
            Assert.Equal(ins.Select(c => c.Compressor), inputs.Compressors);
            Assert.Equal(outs, outputs.Items);
            Assert.Equal(outs.Select(c => c.PEQFilters), outputs.PEQs);
            Assert.Equal(outs.Select(c => c.Compressor), outputs.Compressors);
            Assert.Equal(outs.Select(c => c.Limiter), outputs.Limiters);
            Assert.Equal(outs.Select(c => c.HPF), outputs.HPF);
            Assert.Equal(outs.Select(c => c.LPF), outputs.LPF);

            // the member of the other kind moves up into the slot the first channel held
            inputs.RemoveItem(first.get_InputChannel(1));
            outputs.RemoveItem(first.get_OutputChannel(1));
            Assert.Equal(new[] { second.get_InputChannel(1) }, inputs.Items);
            Assert.Equal(new[] { second.get_OutputChannel(1) }, outputs.Items);

            // UnassignedItems is counted only after the first unit is put under FullLock, and the
            // expected counts of 3 inputs and 7 outputs are taken in that state.
            first.set_Locks(enPanelLock.FullLock, false);
            Assert.Equal(3, inputs.UnassignedItems.Length);
            Assert.Equal(7, outputs.UnassignedItems.Length);
            app.Dispose();
        }

        /// <summary>
        /// Writing a group to a writer that is already closed returns false. The saved document is
        /// then reloaded twice with the first group's opening tag changed, once to version 2 and
        /// once to a non-numeric ID. In both cases no group-loaded event fires, yet the unit itself
        /// still loads.
        /// </summary>
        [Fact]
        public void GroupsFromANewerOrBrokenFileAreNotLoadedAndAFailedWriteIsReported()
        {
            var app = new CKT_DN9848App();
            var unit = app.CreateUnit(new CKT_HostDocument());
            var group = (IKT_OutputGroup)app.CreateGroup(enGroupType.Output);
            group.AddItem(unit.get_OutputChannel(0));
            string xml = HostDocumentXml.Save(app);
            var closed = XmlWriter.Create(new StringBuilder());
            closed.Close();
            Assert.False(group.WriteXML(closed));
            app.Dispose();

            foreach (string attributes in new[] { "Ver=\"2\" ID=\"0\"", "Ver=\"1\" ID=\"x\"" })
            {
                var loaded = new CKT_DN9848App();
                var groups = new List<IKT_Group>();
                loaded.OnDN9848GroupLoaded += (type, g) => groups.Add(g);
                // Replace rewrites only the attributes of the saved group element; the unit part
                // of the XML is left as it was.
                HostDocumentXml.Load(loaded, new CKT_HostDocument(), xml.Replace("<Group Ver=\"1\" ID=\"0\"", "<Group " + attributes));
                Assert.Empty(groups);
                Assert.Single(loaded.Units);
                loaded.Dispose();
            }
        }

        /// <summary>
        /// A full save and load into a fresh app brings back the unit name, channel name, PEQ
        /// clicks, memory name and output group. Saving the loaded app reproduces the original XML
        /// exactly, and the reloaded group still mirrors PEQ edits between its members.
        /// </summary>
        [Fact]
        public void DocumentSavedAndLoadedIntoANewApp()
        {
            var app = new CKT_DN9848App();
            var doc = new CKT_HostDocument();
            IKT_DN9848Unit first = app.CreateUnit(doc), second = app.CreateUnit(doc);
            second.UnitName = "FOH";
            second.get_OutputChannel(3).Name = "Fill";
            second.get_OutputChannel(3).PEQFilters.set_FrequencyClicks(1, 80);
            second[4].MemoryName = "Band";
            var group = (IKT_OutputGroup)app.CreateGroup(enGroupType.Output);
            group.Name = "Mains";
            group.Sections = (byte)OUTPUT_GROUP_SECTIONS_ID.PEQ;
            group.AddItem(first.get_OutputChannel(3));
            group.AddItem(second.get_OutputChannel(3));
            string xml = HostDocumentXml.Save(app);
            app.Dispose();

            var loaded = new CKT_DN9848App();
            var groups = new List<IKT_Group>();
            loaded.OnDN9848GroupLoaded += (type, g) => groups.Add(g);
            HostDocumentXml.Load(loaded, new CKT_HostDocument(), xml);
            // Units are looked up by unit number, so loaded[2] is the second unit that was saved.
            var unit = loaded[2];
            Assert.Equal(2, loaded.Units.Count);
            Assert.Equal("FOH", unit.UnitName);
            Assert.Equal("Fill", unit.get_OutputChannel(3).Name);
            Assert.Equal(80, unit.get_OutputChannel(3).PEQFilters.get_FrequencyClicks(1));
            Assert.Equal("Band", unit[4].MemoryName);
            var read = (IKT_OutputGroup)Assert.Single(groups);
            Assert.Equal("Mains", read.Name);
            // Group members are matched back to the reloaded units' channels, in the order they
            // were added.
            Assert.Equal(new[] { loaded[1].get_OutputChannel(3), unit.get_OutputChannel(3) }, read.Items);
            Assert.Equal(xml, HostDocumentXml.Save(loaded));
            loaded[1].get_OutputChannel(3).PEQFilters.set_FrequencyClicks(1, 90);
            Assert.Equal(90, unit.get_OutputChannel(3).PEQFilters.get_FrequencyClicks(1));
            loaded.Dispose();
        }

        /// <summary>
        /// Writes past the ends of several ranges and checks the results. Band index 12 is refused
        /// by the input setter, and the getter returns band 11's value for it; output index 6
        /// likewise reads band 5. A compressor threshold of 30 leaves the threshold clicks where
        /// they were.
        /// </summary>
        [Fact]
        public void ValuesClampAtTheEndsOfTheirRanges()
        {
            var app = new CKT_DN9848App();
            var unit = app.CreateUnit(new CKT_HostDocument());
            IKT_DN9848InputChannel input = unit.get_InputChannel(0);
            IKT_DN9848OutputChannel output = unit.get_OutputChannel(0);
            input.Delay = 5000;
            Assert.Equal(CKT_DN9848_SIConstants.InptDelayMax, input.Delay, 1);
            input.Delay = 0;
            // A delay of 0 gives click 1, not 0.
            Assert.Equal(1, input.DelayClick);
            output.Phase.Angle = 200;
            Assert.Equal(CKT_DN9848_SIConstants.PhaseAngleMax, output.Phase.Angle);
            input.PEQFilters.set_FrequencyClicks(11, 33);
            output.PEQFilters.set_FrequencyClicks(5, 44);
            Assert.False(input.PEQFilters.set_FrequencyClicks(12, 55));
            Assert.Equal(33, input.PEQFilters.get_FrequencyClicks(12));
            Assert.Equal(44, output.PEQFilters.get_FrequencyClicks(6));
            input.GainClick = 600;
            // Gain clicks stop at 401 when 600 is asked for.
            Assert.Equal(401, input.GainClick);
            short threshold = input.Compressor.Threshold_Clicks;
            input.Compressor.Threshold = 30;
            Assert.Equal(threshold, input.Compressor.Threshold_Clicks);
            app.Dispose();
        }

        /// <summary>
        /// Reset gives input 1 back its default name. A Butterworth HPF accepts a slope of 24
        /// through the graph interface. A PEQ level set to its current value returns false, yet the
        /// unit is still marked dirty.
        /// </summary>
        [Fact]
        public void ChannelResetNamingSlopeAndGroupingFlags()
        {
            var app = new CKT_DN9848App();
            var unit = app.CreateUnit(new CKT_HostDocument());
            var input = unit.get_InputChannel(1);
            input.Name = "Kick";
            input.Reset();
            Assert.Equal("Input B", input.Name);
            var hpf = unit.get_OutputChannel(0).HPF;
            hpf.Type = enHPFType.Butterworth;
            Assert.True(((IKT_GraphHPFFilters)hpf).set_Slope(24));
            Assert.Equal(24, ((IKT_GraphHPFFilters)hpf).get_Slope());
            unit.IsDirty = false;
            var peqs = unit.get_OutputChannel(0).PEQFilters;
            Assert.False(peqs.set_Level(0, peqs.get_Level(0)));
            Assert.True(unit.IsDirty);
            app.Dispose();
        }
}
}
