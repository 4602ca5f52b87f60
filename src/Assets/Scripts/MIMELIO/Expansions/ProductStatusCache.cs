/*
 * Persists product receipts, keyed by product id, to a file under Application.persistentDataPath
 * so they survive restarts. AddProduct and RemoveProduct change the dictionary and rewrite the
 * file at once, while Load replaces the dictionary with the file contents. Each entry carries its
 * age in whole hours, and Save leaves out any entry 336 hours or older. The file is JsonUtility
 * JSON passed through a byte-wise XOR chain that the matching decoder reverses.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEngine;

using Random = System.Random;

namespace MIMELIO.Expansions
{
    /// <summary>
    /// Provides a locally-persisted cache of product transactions received from
    /// the store back-end.  This is meant for the cases where we do not receive confirmation
    /// of a product purchase immediately (or perhaps at all).
    /// </summary>
    public class ProductStatusCache
    {
        [Serializable]
        public class ProductStatus
        {
            /// <summary>
            /// Product id; Load uses it as the dictionary key.
            /// </summary>
            public string i;
            public string r;
            public long t;
        }

        [Serializable]
        public class ProductStatusList
        {
            public int T;
            public List<ProductStatus> P;

            public ProductStatusList()
            {
                P = new List<ProductStatus>();
            }

            /// <summary>
            /// Copies only the values; Load rebuilds the keys from each entry's id.
            /// </summary>
            public ProductStatusList(Dictionary<string, ProductStatus> source)
            {
                P = new List<ProductStatus>(source.Values);
            }
        }

        private readonly string savePath;
        private Dictionary<string, ProductStatus> products = new Dictionary<string, ProductStatus>();
        private readonly long epoch;
        /// <summary>
        /// Age limit in hours: 336 hours is 14 days.
        /// </summary>
        private static readonly long expiration = 336;
        private const long hourConvert = TimeSpan.TicksPerHour;
        /// <summary>
        /// Seeds only the first Salt.Length bytes of the XOR chain; every later byte decodes from
        /// neighbouring stored bytes alone.
        /// </summary>
        private static readonly byte[] Salt = { 0x01, 0x02, 0x03, 0x04, 0x05 };

        public ProductStatusCache()
        {
            savePath = Application.persistentDataPath + "/pr";
            // Fixed reference in whole hours; timestamps count hours since it, so changing it
            // shifts the age of every saved entry.
            epoch = new DateTime(2016, 3, 30).Ticks / hourConvert;
        }

        public void AddProduct(string productId, string receipt)
        {
            // Example: at 500 hours past epoch, t = 500, and any save at hour 836 or later drops
            // the entry.
            var timestamp = DateTime.Now.Ticks / hourConvert - epoch; //time in hours since epoch
            var prod = new ProductStatus { i = productId, r = receipt, t = timestamp };
            // Replaces any earlier entry for the same id, restarting its age.
            products[productId] = prod;
            Save();
        }

        public void RemoveProduct(string productId)
        {
            // Unknown ids cause no file write.
            if (products.ContainsKey(productId))
            {
                products.Remove(productId);
                Save();
            }
        }

        public bool GetReceipt(string productId, out string receipt)
        {
            bool result = false;
            ProductStatus stat;
            if (products.TryGetValue(productId, out stat))
            {
                result = true;
                receipt = stat.r;
            }
            else
            {
                receipt = null;
            }
            return result;
        }

        public void Save()
        {
            var newProds = new Dictionary<string, ProductStatus>();
            var nowTicks = DateTime.Now.Ticks / hourConvert - epoch;
            foreach (var kvp in products)
            {
                var item = kvp.Value;
                // Only the file loses expired entries; the dictionary keeps them, so GetReceipt
                // can still return them until the next Load.
                if (nowTicks - item.t < expiration)
                {
                    newProds.Add(kvp.Key, kvp.Value);
                }
            }

            var saveItem = new ProductStatusList(newProds) { T = new DateTime().Millisecond };
            var content = JsonUtility.ToJson(saveItem);
            var obfuscated = Obfuscate(content);

            // A null result from encoding means nothing is written and any old file stays.
            if (obfuscated != null)
            {
                File.WriteAllBytes(savePath, obfuscated);
            }
        }

        public void Load()
        {
            if (!File.Exists(savePath))
            {
                return;
            }
            var obfuscated = File.ReadAllBytes(savePath);
            var content = Deobfuscate(obfuscated);
            // Cleared before parsing, so an empty or unreadable file leaves the cache empty.
            products.Clear();
            if (!string.IsNullOrEmpty(content))
            {
                ProductStatusList items = null;
                try
                {
                    items = JsonUtility.FromJson<ProductStatusList>(content);
                }
                catch (Exception)
                {
                    // Content that cannot be parsed deletes the file; items stays null, so nothing
                    // is added.
                    File.Delete(savePath);
                }
                if (items != null)
                {
                    var dirty = false;
                    var nowTicks = DateTime.Now.Ticks / hourConvert - epoch;
                    foreach (var prod in items.P)
                    {
                        products.Add(prod.i, prod);
                        // Expired entries still load, but any one of them triggers a Save that
                        // rewrites the file without them.
                        dirty = dirty || (nowTicks - prod.t >= expiration);
                    }
                    if (dirty)
                    {
                        Save();
                    }
                }
            }
        }

        /// <summary>
        /// "Encrypts" data using a fixed salt.
        /// Use of Xor cipher was a conscious decision.  The security is minimal, but the processing is as fast as possible.
        /// The point is not to keep the data secret, just make it look like gibberish if the file is opened.
        /// </summary>
        /// <param name="content">Data to be encrypted</param>
        /// <returns>Raw encrypted data</returns>
        public static byte[] Obfuscate(string content)
        {
            byte[] result = null;
            try
            {
                var reg = Encoding.UTF8.GetBytes(content);
                result = new byte[reg.Length];

                for (int i = 0; i < reg.Length; ++i)
                {
                    // Each output byte is the input byte XOR the output byte Salt.Length places
                    // earlier, or XOR the matching Salt byte for the first places.
                    result[i] = (byte)((i >= Salt.Length ? result[i - Salt.Length] : Salt[i]) ^ reg[i]);
                }
            }
            catch (Exception)
            { }
            return result;
        }

        public static string Deobfuscate(byte[] content)
        {
            var result = string.Empty;
            try
            {
                var reg = new byte[content.Length];
                for (int i = 0; i < content.Length; ++i)
                {
                    // For positions past the salt, plain[i] = stored[i] XOR stored[i -
                    // Salt.Length], which inverts the encoder's stored[i] = stored[i -
                    // Salt.Length] XOR plain[i].
                    reg[i] = (byte)((i >= Salt.Length ? content[i - Salt.Length] : Salt[i]) ^ content[i]);
                }

                result = Encoding.UTF8.GetString(reg);
            }
            catch (Exception)
            {
                // Failures such as null input give null, which Load treats like empty content.
                result = null;
            }
            return result;
        }
    }
}
