/*
 * Lines of the phone's devices.json, one JSON object per simulated device, passed to PhoneRun so
 * that each test sees only the devices it names. Every object carries the same fields: Id, Name,
 * Product, Firmware, NightLight, Pairing and Rssi. The Original entries differ in Firmware and
 * NightLight, so tests can reach the paths that depend on firmware. Two entries repeat another
 * entry's Id and Name and change one field, so a test can present the same unit in a different
 * state.
 */
namespace JalviFen.Tests
{
    /// <summary>Simulated devices nearby, as lines of the phone's devices.json (stubs/Devices).</summary>
    public static class Devices
    {
        /// <summary>
        /// The four main products each have one entry here (Original, Pro, Breez, Button), each
        /// with its own Id. Button alone has both NightLight and Pairing false.
        /// </summary>
        public const string Original = "{ \"Id\": \"8b408a58-bcdf-4c3d-bbd4-405cab45a3f4\", \"Name\": \"Prirozo-A3F4\", \"Product\": \"Original\", \"Firmware\": \"V3\", \"NightLight\": true, \"Pairing\": true, \"Rssi\": -58 }";
        public const string Pro = "{ \"Id\": \"4647dd20-0fe9-4824-a7b3-32e059127553\", \"Name\": \"Prirozo-Szpro-7553\", \"Product\": \"Pro\", \"Firmware\": \"V6\", \"NightLight\": true, \"Pairing\": true, \"Rssi\": -64 }";
        public const string Breez = "{ \"Id\": \"fd0123e5-fc23-484a-944b-dc1ec8d49e7b\", \"Name\": \"Prirozo-Breez-9E7B\", \"Product\": \"Breez\", \"Firmware\": \"V6\", \"NightLight\": true, \"Pairing\": true, \"Rssi\": -71 }";
        public const string Button = "{ \"Id\": \"af0db8ca-baf1-4c6d-a9e6-ddb8c2c89b11\", \"Name\": \"Prirozo-SnBtn-9B11\", \"Product\": \"Button\", \"Firmware\": \"V4\", \"NightLight\": false, \"Pairing\": false, \"Rssi\": -77 }";
        public const string OriginalV2 = "{ \"Id\": \"5d1f3c2a-7e4b-4f0a-9c61-2b8e7d4a6c10\", \"Name\": \"Prirozo-6C10\", \"Product\": \"Original\", \"Firmware\": \"V2\", \"NightLight\": false, \"Pairing\": true, \"Rssi\": -60 }";
        public const string OriginalV1 = "{ \"Id\": \"e7a30c51-9b42-4d8e-a6f1-0c3b5d2e8f47\", \"Name\": \"Prirozo-8F47\", \"Product\": \"Original\", \"Firmware\": \"V1\", \"NightLight\": false, \"Pairing\": true, \"Rssi\": -61 }";
        public const string OriginalV5 = "{ \"Id\": \"c2e9a4b7-3d58-4f16-8e0b-71a6d5f39b24\", \"Name\": \"Prirozo-9B24\", \"Product\": \"Original\", \"Firmware\": \"V5\", \"NightLight\": true, \"Pairing\": true, \"Rssi\": -62 }";
        public const string Moon = "{ \"Id\": \"03d8fdef-7981-4e7d-af1a-af3f0e3f5ddf\", \"Name\": \"Prirozo-Snzmn-5DDF\", \"Product\": \"Moon\", \"Firmware\": \"V2\", \"NightLight\": false, \"Pairing\": true, \"Rssi\": -83 }";
        /// <summary>
        /// This is Original with the same Id, Name, Firmware and Rssi, but with Pairing set to
        /// false.
        /// </summary>
        public const string OriginalNotPairing = "{ \"Id\": \"8b408a58-bcdf-4c3d-bbd4-405cab45a3f4\", \"Name\": \"Prirozo-A3F4\", \"Product\": \"Original\", \"Firmware\": \"V3\", \"NightLight\": true, \"Pairing\": false, \"Rssi\": -58 }";
        /// <summary>
        /// This is Button with every field equal except Rssi, which drops from -77 to -93, the
        /// weakest signal in the list.
        /// </summary>
        public const string ButtonFar = "{ \"Id\": \"af0db8ca-baf1-4c6d-a9e6-ddb8c2c89b11\", \"Name\": \"Prirozo-SnBtn-9B11\", \"Product\": \"Button\", \"Firmware\": \"V4\", \"NightLight\": false, \"Pairing\": false, \"Rssi\": -93 }";
    }
}
