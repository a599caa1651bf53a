using System;
using System.Collections.Generic;

namespace EvroFen.Domain.Keyboard
{
    /// <summary>
    /// Classifies one installed keyboard layout (HKL). For the standard layouts the high word
    /// equals a language identifier; values from 0xF000 up carry a layout id whose KLID is
    /// looked up separately.
    /// </summary>
    public static class KeyboardLayoutId
    {
        private const uint UsArrangement = 0x00000409;
        private const uint RussianArrangement = 0x00000419;
        private const uint UkrainianArrangement = 0x00000422;

        /// <param name="klidOfLayoutId">
        /// Returns the KLID registered for a layout id. When null, such layouts are not
        /// classified.
        /// </param>
        public static Lang? Classify(uint hkl, Func<int, string?>? klidOfLayoutId = null)
        {
            var languageId = hkl >> 16;
            if (languageId < 0xF000)
                return languageId switch
                {
                    UsArrangement => Lang.En,
                    RussianArrangement => Lang.Ru,
                    UkrainianArrangement => Lang.Uk,
                    _ => null,
                };
            var klid = klidOfLayoutId?.Invoke((int)(languageId & 0xFFF));
            return klid is null ? null : ClassifyKlid(klid);
        }

        /// <summary>
        /// Classifies a KLID string such as "00000409".
        /// </summary>
        public static Lang? ClassifyKlid(string klid) => klid.ToUpperInvariant() switch
        {
            "00000409" => Lang.En,
            "00000419" => Lang.Ru,
            "00000422" or "00020422" => Lang.Uk,
            _ => null,
        };

        /// <summary>
        /// The installed layout to use for a language: the standard layout when it is
        /// installed, otherwise the first installed layout that classifies as that language.
        /// </summary>
        public static uint? Preferred(
            IEnumerable<uint> installed, Lang lang, Func<int, string?>? klidOfLayoutId = null)
        {
            var exact = lang switch
            {
                Lang.En => 0x0409_0409u,
                Lang.Ru => 0x0419_0419u,
                _ => 0x0422_0422u,
            };
            uint? fallback = null;
            foreach (var candidate in installed)
            {
                if (candidate == exact) return candidate;
                if (fallback is null && Classify(candidate, klidOfLayoutId) == lang)
                    fallback = candidate;
            }
            return fallback;
        }
    }
}
