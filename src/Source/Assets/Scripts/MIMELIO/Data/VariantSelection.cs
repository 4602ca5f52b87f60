/*
 * Serializable list of integer variant ids, empty until filled.
 */
using System.Collections.Generic;
using System;

namespace MIMELIO.Data
{
    [Serializable]
    public class VariantSelection
    {
        public List<int> Variants = new List<int>();
    }
}
