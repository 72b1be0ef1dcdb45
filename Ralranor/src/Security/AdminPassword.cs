/*
 * Issues and checks time-limited admin passwords. Create packs a start time and a duration in
 * 5-minute blocks into a 32-bit word. It then scrambles the word's four bytes through 33 to 58
 * reversible rounds, the count set by a random salt, and writes the salt as a letter followed by
 * the word in decimal. Parse undoes these steps in reverse order, using the salt read back from
 * the letter, and rebuilds the start and expiry times. Validate wraps Parse and checks that a
 * given moment, or the current time, falls inside that window; nothing is kept between calls,
 * because the password itself carries all the state.
 */
using System;

namespace Ralranor.Security
{
    /// <summary>
    /// Klasse für Administratorpasswort.
    /// </summary>
    /// <remarks>
    /// Passwortformat:
    /// 1 Buchstabe für Passwortsalz
    /// + 1..10 numerische Zeichen (max. unsigned int)
    /// Klartextstruktur:
    /// 0-23:   Gültigkeitsbeginn:
    ///         0-3     Jahr - 2000
    ///         4-7     Monat
    ///         8-12    Tag
    ///         13-17   h
    ///         18-23   min
    ///         24-31   Anzahl 5 Minutenblöcke
    /// </remarks>
    public sealed class AdminPassword
    {
        /// <summary>
        /// Erzeugung eines Administratorkennworts.
        /// </summary>
        /// <param name="validityDate">Gültigkeitsbeginn.</param>
        /// <param name="expirationDate">Verfallsdatum.</param>
        /// <returns>Administratorkennwort.</returns>
        public static string Create(DateTime validityDate, DateTime expirationDate)
        {
            // Rejecting reversed ranges keeps the span passed on from being negative; equal dates
            // are allowed and give a zero-block password.
            if (validityDate > expirationDate)
            {
                string message = "Gültigkeitsbeginn grösser als Verfallszeitpunkt";
                throw new SecurityException(message, "AdminPassword.Create");
            }
            // The year is stored as an offset from 2000, so earlier years cannot be encoded.
            if (validityDate.Year < 2000)
            {
                string message = "Gültigkeitsbeginn liegt vor Jahr 2000";
                throw new SecurityException(message, "AdminPassword.Create");
            }
            // The other overload reduces the span to 5-minute blocks and enforces the upper limit.
            return Create(validityDate, (expirationDate - validityDate));
        }

        /// <summary>
        /// Erzeugung eines Administratorkennworts.
        /// </summary>
        /// <param name="validityDate">Gültigkeitsbeginn.</param>
        /// <param name="validityPeriod">Gültigkeitsdauer.</param>
        /// <returns>Administratorkennwort.</returns>
        public static string Create(DateTime validityDate, TimeSpan validityPeriod)
        {
            // At most 255 blocks fit in the top byte, i.e. 1275 minutes (21 h 15 min); 1280
            // minutes gives 256 and is refused.
            if ((validityPeriod.TotalMinutes / 5.0) > 255.0)
            {
                string message = "Gültigkeitsdauer maximal 255 * 5 Minuten";
                throw new SecurityException(message, "AdminPassword.Create");
            }
            // Fields are OR-ed in following the bit layout in the class remarks, and seconds of
            // validityDate are dropped. Example: Minute 30 becomes 30 << 18 = 7864320.
            UInt32 value = 0;
            value |= (UInt32)((validityDate.Year - 2000) & 0b_1111);
            value |= (UInt32)((validityDate.Month & 0b_1111) << 4);
            value |= (UInt32)((validityDate.Day & 0b_1_1111) << 8);
            value |= (UInt32)((validityDate.Hour & 0b_1_1111) << 13);
            value |= (UInt32)((validityDate.Minute & 0b_11_1111) << 18);
            // The cast truncates to whole minutes and the division floors to whole blocks. So 12
            // minutes becomes 2 blocks, and the password expires after 10 minutes.
            value |= ((UInt32)validityPeriod.TotalMinutes / 5 & 0b_1111_1111) << 24;
            Random rand = new Random();
            // The salt 0..25 picks both the leading letter A..Z and the round count, so the same
            // times can yield up to 26 different passwords.
            UInt32 salt = (UInt32)rand.Next(0, 26);
            // Bytes are in the platform's BitConverter order; Parse converts the same way, so both
            // sides agree.
            Byte[] num = BitConverter.GetBytes(value);
            // Runs 33 + salt rounds, from 33 to 58. Parse replays the inverse of every step in
            // exact reverse order and count, so any change here needs the mirrored change there.
            for (int i = 0; i <= (32 + salt); ++i)
            {
                // Each XOR changes one byte by a value computed only from the other three, so
                // applying the same XOR again restores it.
                num[3] ^= (Byte)(num[0] ^ (num[1] | num[2]));
                num[2] ^= (Byte)(num[3] ^ (num[0] & num[1]));
                num[1] ^= (Byte)(num[2] ^ (num[3] | num[0]));
                num[0] ^= (Byte)(num[1] ^ (num[2] & num[3]));
                Byte tmp = num[0]; num[0] = num[2]; num[2] = tmp;
                tmp = num[0]; num[0] = num[1]; num[1] = tmp;
                tmp = num[2]; num[2] = num[3]; num[3] = tmp;
                // The increment wraps at 255; Parse undoes it with a decrement on the same index.
                ++num[(i + 1) & 3];
                // The index pairs are 0 with 3 and 1 with 2, never the same byte, so this XOR is
                // reversible too.
                num[i & 3] ^= num[(i & 3) ^ 3];
            }
            // value can now be any 32-bit number, written below as 1 to 10 decimal digits.
            value = BitConverter.ToUInt32(num, 0);
            // The salt letter is built from a two-byte char buffer; Parse recovers it by taking
            // byte 0 of BitConverter.GetBytes on the first character.
            Byte[] raw = new Byte[] { (Byte)(salt + (Byte)'A'), 0 };
            return BitConverter.ToChar(raw, 0).ToString() + value.ToString();
        }

        /// <summary>
        /// Validierung eines Administratorkennworts.
        /// </summary>
        /// <param name="password">Administratorkennwort.</param>
        /// <returns>true, wenn das Kennwort gültig ist,
        /// sonst false.</returns>
        public static bool Validate(String password)
        { return Validate(password, DateTime.Now); }

        /// <summary>
        /// Validierung eines Administratorkennworts.
        /// </summary>
        /// <param name="password">Administratorkennwort.</param>
        /// <param name="date">Datum für die Gültigkeitsprüfung.</param>
        /// <returns>true, wenn das Kennwort gültig ist,
        /// sonst false.</returns>
        public static bool Validate(String password, DateTime date)
        {
            // Null is rejected with an exception, while malformed text only makes Parse return
            // false.
            if (password == null)
            {
                throw new ArgumentNullException("password"
                    , "Ungültiges Passwort");
            }
            DateTime validityDate, expirationDate;
            // Both bounds are inclusive, so a zero-block password is valid only at exactly its
            // start minute.
            return Parse(password, out validityDate, out expirationDate)
                && (date >= validityDate) && (date <= expirationDate);
        }

        /// <summary>
        /// Validierung eines Administratorkennworts.
        /// </summary>
        /// <param name="password">Administratorkennwort.</param>
        /// <param name="validityDate">Gültigkeitsbeginn.</param>
        /// <param name="expirationDate">Verfallsdatum.</param>
        /// <returns>true, wenn das Kennwort gültig ist,
        /// sonst false.</returns>
        public static bool Validate(String password
            , out DateTime validityDate, out DateTime expirationDate)
        {
            if (password == null)
            {
                throw new ArgumentNullException("password"
                    , "Ungültiges Passwort");
            }
            // The out dates come straight from Parse. They are DateTime.MinValue when decoding
            // fails, and the decoded window otherwise, even when the current time lies outside it.
            return Parse(password, out validityDate, out expirationDate)
                && (DateTime.Now >= validityDate) && (DateTime.Now <= expirationDate);
        }

        /// <summary>
        /// Extraktion der Daten aus dem Passwort.
        /// </summary>
        /// <param name="password">Passwort.</param>
        /// <param name="validityDate">Gültigkeitsbeginn.</param>
        /// <param name="expirationDate">Verfallsdatum.</param>
        /// <returns>true, wenn das Kennwort gültig ist,
        /// sonst false.</returns>
        private static bool Parse(String password
            , out DateTime validityDate, out DateTime expirationDate)
        {
            // Out parameters must be assigned on every path; MinValue marks a failed decode.
            validityDate = DateTime.MinValue;
            expirationDate = DateTime.MinValue;
            bool success = true;
            // One letter plus at least one digit is the shortest accepted form.
            success &= (password.Length >= 2);
            success = success && Char.IsUpper(password[0]);
            UInt32 salt = 0;
            if (success)
            {
                Byte[] tmp = BitConverter.GetBytes(password[0]);
                // The salt is the letter's offset from 'A'; for example, 'C' gives 2 and thus 35
                // inverse rounds.
                salt = (UInt32)(tmp[0] - (Byte)'A');
            }
            UInt32 value = 0;
            if (success)
            {
                // UInt32.Parse throws on non-digit text or values above 4294967295, and any
                // exception marks the password invalid.
                try
                { value = UInt32.Parse(password.Substring(1)); }
                catch { success = false; }
            }
            if (success)
            {
                Byte[] num = BitConverter.GetBytes(value);
                // Mirrors Create's loop: i runs from 32 + salt down to 0, and each line undoes the
                // matching line of Create in reverse order. The index expressions using i
                // therefore match the forward pass for the same i.
                for (int i = (32 + (int)salt); i >= 0; --i)
                {
                    num[i & 3] ^= num[(i & 3) ^ 3];
                    --num[(i + 1) & 3];
                    Byte tmp = num[2]; num[2] = num[3]; num[3] = tmp;
                    tmp = num[0]; num[0] = num[1]; num[1] = tmp;
                    tmp = num[0]; num[0] = num[2]; num[2] = tmp;
                    num[0] ^= (Byte)(num[1] ^ (num[2] & num[3]));
                    num[1] ^= (Byte)(num[2] ^ (num[3] | num[0]));
                    num[2] ^= (Byte)(num[3] ^ (num[0] & num[1]));
                    num[3] ^= (Byte)(num[0] ^ (num[1] | num[2]));
                }
                value = BitConverter.ToUInt32(num, 0);
            }
            if (success)
            {
                // Fields are unpacked with the masks Create used, so the year comes back as
                // 2000..2015.
                int year = ((int)value & 0b_1111) + 2000;
                int month = (int)(value >> 4) & 0b_1111;
                int day = (int)(value >> 8) & 0b_1_1111;
                int hour = (int)(value >> 13) & 0b_1_1111;
                int minute = (int)(value >> 18) & 0b_11_1111;
                // Not every 32-bit value is a real time. Month 0 or 13..15, day 0 or past the
                // month's end, hour 24..31 or minute 60..63 make the constructor throw, and the
                // password counts as invalid.
                try
                { validityDate = new DateTime(year, month, day, hour, minute, 0); }
                catch { success = false; }
            }
            if (success)
            {
                // The top byte is the block count; for example, 24 blocks put the expiry 120
                // minutes after the start.
                int duration = ((int)(value >> 24) & 0b_1111_1111) * 5;
                expirationDate = validityDate + TimeSpan.FromMinutes(duration);
            }
            return success;
        }
    }
}
