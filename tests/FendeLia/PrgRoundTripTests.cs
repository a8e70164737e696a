/*
 * Checks FendeLia programming classes by reflection. A test builds an instance from a null or
 * hand-made block and fills its settable properties with distinct non-zero values. It serialises
 * the instance with GetProgramming or GetBuffer, rebuilds a second instance from those bytes, then
 * compares property by property. Settable gives Fill and AssertSame the same properties in the
 * same order, so the array Fill returns lines up index for index with what AssertSame reads back.
 * Other theories check that the device's protocol bytes are kept and that the LAN/GSM block is 32
 * bytes and stable.
 */
using System;
using System.Linq;
using System.Reflection;
using FendeLia;
using Xunit;

namespace Tests.FendeLia
{
    // Every setting a peripheral window sets must come back from the class's own block: the
    // window writes the block to the device and reads it back the same way.
    public class PrgRoundTripTests
    {
        // Gives each writable byte/ushort/uint/byte[] property of the object a distinct value and
        // returns a copy of what was set.
        private static object[] Fill(object prg, int seed)
        {
            // Same list and order that AssertSame uses, so set[i] corresponds to props[i] there.
            var props = Settable(prg.GetType());
            var set = new object[props.Length];
            for (int i = 0; i < props.Length; i++)
            {
                var p = props[i];
                // Values step by 7 per property from the seed: with seed 3 they are 3, 10, 17 and
                // so on, so neighbouring fields differ.
                int v = seed + i * 7;
                object value;
                // The mask keeps each value below the type's top bit and OR 1 makes it odd, so it
                // is never zero. For example, v = 10 gives 10 & 0x7F | 1 = 11. A zero would match
                // a default object and hide a field that was never written or read.
                if (p.PropertyType == typeof(byte)) value = (byte)(v & 0x7F | 1);
                else if (p.PropertyType == typeof(ushort)) value = (ushort)(v * 131 & 0x7FFF | 1);
                else if (p.PropertyType == typeof(uint)) value = (uint)(v * 65599) & 0x7FFFFFFF | 1;
                else
                {
                    // Arrays keep their current length so the block layout is unchanged; element k
                    // is v + 3k with the low bit set.
                    var old = (byte[])p.GetValue(prg);
                    value = Enumerable.Range(0, old.Length).Select(k => (byte)(v + k * 3 | 1)).ToArray();
                }
                p.SetValue(prg, value);
                // The expected copy of an array is a clone, so later changes made through the
                // array the property returned cannot alter it.
                set[i] = value is byte[] b ? b.Clone() : value;
            }
            return set;
        }

        // Reserved bytes (Free, dummy) and what only the device reports (protocol, crypto code,
        // customisation) are not settings a window sets.
        private static readonly string[] NotSettings = { "Free", "dummy", "Protocol", "CryptoCode", "SynchroValue", "Personalizzazione" };

        /// <summary>
        /// Keeps public instance properties that can be read and written, are not indexers, and
        /// have one of the four types Fill knows. Ordering by metadata token gives the same order
        /// on every call.
        /// </summary>
        private static PropertyInfo[] Settable(Type t) => t.GetProperties(BindingFlags.Public | BindingFlags.Instance)
            .Where(p => p.CanRead && p.CanWrite && p.GetIndexParameters().Length == 0
                && !NotSettings.Any(n => p.Name.IndexOf(n, StringComparison.OrdinalIgnoreCase) >= 0)
                && (p.PropertyType == typeof(byte) || p.PropertyType == typeof(ushort) || p.PropertyType == typeof(uint) || p.PropertyType == typeof(byte[])))
            .OrderBy(p => p.MetadataToken).ToArray();

        private static void AssertSame(Type t, object[] expected, object actual)
        {
            var props = Settable(t);
            for (int i = 0; i < props.Length; i++)
                Assert.True(Equals(expected[i], props[i].GetValue(actual)) || (expected[i] is byte[] a && a.SequenceEqual((byte[])props[i].GetValue(actual))),
                    $"{t.Name}.{props[i].Name} did not survive the round trip");
        }

        [Theory]
        [InlineData(typeof(PrgWlinkApe))]
        [InlineData(typeof(PrgWlinkBora))]
        [InlineData(typeof(PrgWlinkContatti))]
        [InlineData(typeof(PrgWlinkExtender))]
        [InlineData(typeof(PrgWlinkGemini))]
        [InlineData(typeof(PrgWlinkGuardianObs))]
        [InlineData(typeof(PrgWlinkNemo))]
        [InlineData(typeof(PrgWlinkObserver))]
        [InlineData(typeof(PrgWlinkRem))]
        [InlineData(typeof(PrgWlinkSense))]
        [InlineData(typeof(PrgWlinkSensoreEsterno))]
        [InlineData(typeof(PrgWlinkSensoreInterno))]
        [InlineData(typeof(PrgWlinkSentinelInnova))]
        [InlineData(typeof(PrgWlinkSirena))]
        [InlineData(typeof(PrgWlinkUniguard))]
        [InlineData(typeof(PrgWlinkVega))]
        [InlineData(typeof(PrgWlinkCryptoTwin))]
        [InlineData(typeof(PrgWlinkVision))]
        public void WlinkRadioBlock_SettingsSurviveWriteThenRead(Type t)
        {
            // The argument array holding one null calls the one-parameter constructor with a null
            // block. A bare null would ask for a parameterless constructor instead.
            object prg = Activator.CreateInstance(t, new object[] { null });
            object[] set = Fill(prg, 3);
            // Some classes have GetProgramming(bool) and some have no parameter. False is passed
            // here, while the LAN theory passes true for its 32-byte form.
            byte[] block = (byte[])t.GetMethod("GetProgramming").Invoke(prg, t.GetMethod("GetProgramming").GetParameters().Length == 1 ? new object[] { false } : null);
            object back = Activator.CreateInstance(t, new object[] { null });
            var setter = t.GetMethod("SetProgramming");
            // SetProgramming is given the same false flag where it takes one.
            setter.Invoke(back, setter.GetParameters().Length == 2 ? new object[] { block, false } : new object[] { block });
            AssertSame(t, set, back);
        }

        // The windows show the device's Wlink protocol from byte 46 of the block they get back from
        // a class that has the protocol word, and write the block back to the device.
        [Theory]
        [InlineData(typeof(PrgWlinkContatti))]
        [InlineData(typeof(PrgWlinkGemini))]
        [InlineData(typeof(PrgWlinkObserver))]
        [InlineData(typeof(PrgWlinkRem))]
        [InlineData(typeof(PrgWlinkSensoreEsterno))]
        [InlineData(typeof(PrgWlinkSentinelInnova))]
        [InlineData(typeof(PrgWlinkUniguard))]
        [InlineData(typeof(PrgWlinkVega))]
        public void WlinkRadioBlock_KeepsTheDeviceProtocol(Type t)
        {
            // Only bytes 46 and 47 of the block are non-zero. The protocol properties are never
            // set, so GetProgramming(false) must carry both bytes through from the constructor's
            // block.
            byte[] device = new byte[48];
            device[46] = 0x03;
            device[47] = 0x01;
            object prg = Activator.CreateInstance(t, new object[] { device });
            byte[] block = (byte[])t.GetMethod("GetProgramming").Invoke(prg, new object[] { false });
            Assert.Equal(0x03, block[46]);
            Assert.Equal(0x01, block[47]);
        }

        // The Vision window reads the device's block into a default object and shows the
        // protocol from byte 42 (Personalizzazione) of the block it writes back.
        [Fact]
        public void WlinkVisionBlock_KeepsTheDeviceProtocol()
        {
            byte[] device = new byte[48];
            device[42] = 0x03;
            // Vision differs: it starts from the default constructor, reads the block through
            // SetProgramming, and keeps the protocol at byte 42.
            PrgWlinkVision prg = new PrgWlinkVision();
            prg.SetProgramming(device);
            Assert.Equal(0x03, prg.GetProgramming()[42]);
        }

        // The LAN/GSM interface carries a 32-byte block without addressing: the settings must fit
        // in it and come back.
        [Theory]
        [InlineData(typeof(PrgWlinkBora))]
        [InlineData(typeof(PrgWlinkContatti))]
        [InlineData(typeof(PrgWlinkGemini))]
        [InlineData(typeof(PrgWlinkGuardianObs))]
        [InlineData(typeof(PrgWlinkNemo))]
        [InlineData(typeof(PrgWlinkObserver))]
        [InlineData(typeof(PrgWlinkSense))]
        [InlineData(typeof(PrgWlinkSensoreEsterno))]
        [InlineData(typeof(PrgWlinkSensoreInterno))]
        [InlineData(typeof(PrgWlinkSentinelInnova))]
        [InlineData(typeof(PrgWlinkSirena))]
        [InlineData(typeof(PrgWlinkUniguard))]
        [InlineData(typeof(PrgWlinkVega))]
        public void WlinkLanBlock_Is32BytesAndKeepsTheSettings(Type t)
        {
            // Fill's result is ignored because this check is on bytes. An object rebuilt with
            // SetProgramming(block, true) must give the same 32 bytes back.
            object prg = Activator.CreateInstance(t, new object[] { null });
            Fill(prg, 5);
            byte[] block = (byte[])t.GetMethod("GetProgramming").Invoke(prg, new object[] { true });
            Assert.Equal(32, block.Length);
            object back = Activator.CreateInstance(t, new object[] { null });
            t.GetMethod("SetProgramming").Invoke(back, new object[] { block, true });
            Assert.Equal(block, (byte[])t.GetMethod("GetProgramming").Invoke(back, new object[] { true }));
        }

        [Theory]
        [InlineData(typeof(PrgRsBlock))]
        [InlineData(typeof(PrgRsBora))]
        [InlineData(typeof(PrgRsGemini))]
        [InlineData(typeof(PrgRsSentinelInnova))]
        [InlineData(typeof(PrgDsound))]
        [InlineData(typeof(PrgFlyRs))]
        [InlineData(typeof(PrgSirenaRs))]
        [InlineData(typeof(PrgStarlight))]
        [InlineData(typeof(PrgVision))]
        public void RsBlock_SettingsSurviveWriteThenRead(Type t)
        {
            // RS classes are rebuilt by passing the block to the constructor. GetBuffer is used
            // where a class has it, otherwise the parameterless GetProgramming.
            object prg = Activator.CreateInstance(t, new object[] { null });
            object[] set = Fill(prg, 9);
            var get = t.GetMethod("GetBuffer") ?? t.GetMethod("GetProgramming");
            byte[] block = (byte[])get.Invoke(prg, null);
            object back = Activator.CreateInstance(t, new object[] { block });
            AssertSame(t, set, back);
        }
    }
}
