/*
 * Computes a SHA-256 digest incrementally through the HashAlgorithm hooks. OnInit resets the state
 * words and counters, and OnProcess feeds input through a 64-byte block buffer into Compress.
 * OnFinish pads the tail with 0x80, zeros and the bit length, compresses once or twice more, and
 * emits the eight state words as 32 bytes. OnInit has to run before the other hooks because it
 * creates m_State. Compress updates m_State and reuses the per-instance scratch arrays s and w, so
 * one instance carries one computation at a time.
 */
using Ralranor;
using System;

namespace Ralranor.Security.Cryptography
{
    /// <summary>
    /// Klasse zur Berechnung der SHA-256 Prüfsumme.
    /// </summary>
    public sealed class SHA256Algorithm : HashAlgorithm
    {
        // Aktuelle Prüfsumme
        private UInt32[] m_State;
        // Bisher verarbeitete Datenlänge in Bit
        private UInt64 m_TotalLength;
        // Anzahl der Bytes im Puffer
        private int m_CurrentLength;

        /// <summary>
        /// Größe der Prüfsumme in Bit.
        /// </summary>
        public override int HashSize
        {
            // OnFinish returns 32 bytes, which matches 256 / 8.
            get { return 256; }
        }

        /// <summary>
        /// Interne Daten für Neuberechnung.
        /// </summary>
        protected override void OnInit()
        {
            // Interne Werte initialisieren
            m_TotalLength = 0;
            // Bytes waiting in m_Buffer stay below 64 between calls, because a full buffer is
            // compressed and reset at once.
            m_CurrentLength = 0;
            // Aktuelle Prüfsumme:
            m_State = new UInt32[8];
            // These are the initial hash values of the SHA-256 standard; every computation must
            // start from them for the digest to match other implementations.
            m_State[0] = 0x6a09e667;
            m_State[1] = 0xbb67ae85;
            m_State[2] = 0x3c6ef372;
            m_State[3] = 0xa54ff53a;
            m_State[4] = 0x510e527f;
            m_State[5] = 0x9b05688c;
            m_State[6] = 0x1f83d9ab;
            m_State[7] = 0x5be0cd19;
        }

        /// <summary>
        /// Datenblöcke zur Prüfsummenbildung bereitstellen.
        /// </summary>
        /// <param name="data">Zusätzlicher Datenblock.</param>
        /// <param name="offset">Beginn Datenbereich in Block.</param>
        /// <param name="count">Länge Datenblock.</param>
        protected override void OnProcess(byte[] data, int offset, int count)
        {
            try
            {
                // A count of zero does nothing. Otherwise input is consumed either as whole blocks
                // taken straight from data, when nothing is buffered, or by topping up the buffer.
                while (count > 0)
                {
                    // Blöcke ab 64 Datenbytes direkt verarbeiten
                    if ((m_CurrentLength == 0) && (count >= m_Buffer.Length))
                    {
                        // 64 Datenbytes direkt verarbeiten
                        Compress(data, offset);
                        // 512 Datenbits verarbeitet
                        m_TotalLength += (ulong)(m_Buffer.Length << 3);
                        // Datenbytes abgearbeitet
                        offset += m_Buffer.Length;
                        // Advancing offset together with count makes the next pass read the
                        // following block.
                        count -= m_Buffer.Length;
                    }
                    else
                    {
                        // Anzahl der zu Kopierenden Bytes:
                        int cnt = Math.Min(count, m_Buffer.Length - m_CurrentLength);
                        // Datenblöcke kopieren
                        Buffer.BlockCopy(data, offset, m_Buffer, m_CurrentLength, cnt);
                        // Länge aktualisieren
                        m_CurrentLength += cnt;
                        // Example: with 10 bytes buffered and 100 arriving, 54 are copied, the
                        // full buffer is compressed, and the remaining 46 are copied as well,
                        // since they are fewer than 64.
                        offset += cnt;
                        count -= cnt;
                        // Resetting m_CurrentLength after compressing keeps the rule that OnFinish
                        // sees fewer than 64 buffered bytes.
                        if (m_CurrentLength == m_Buffer.Length)
                        {
                            // Wenn Puffer voll, Verarbeitung und Längenberechnung
                            Compress(m_Buffer, 0);
                            // 512 Datenbits verarbeitet
                            m_TotalLength += (ulong)(m_Buffer.Length << 3);
                            m_CurrentLength = 0;
                        }
                    }
                }
            }
            catch (CryptoException)
            {
                // A CryptoException passes through unchanged, so errors already wrapped in
                // Compress are not wrapped twice.
                throw;
            }
            catch (Exception e)
            {
                // Any other failure, such as offset or count lying outside data, is wrapped with
                // the method name and the original exception.
                throw new CryptoException("Unerwartete Ausnahme"
                    , "SHA256Algorithm.OnProcess"
                    , e);
            }
        }

        /// <summary>
        /// Abschluss der Berechnung.
        /// </summary>
        /// <returns>Berechnete (Message)digest.</returns>
        protected override byte[] OnFinish()
        {
            try
            {
                //		#1: Fülle bis zur 512 Bit Grenze mit  10...0
                // Gesamtlänge berechnen:
                m_TotalLength += (ulong)((m_CurrentLength) << 3);
                // The total bit count includes the partial buffer. tl holds it in the order
                // selected by BitConverterEndiness.Big, and its length fixes the tail reserved at
                // the end of the last block.
                Byte[] tl = BitConverterEx.GetBytes(m_TotalLength, BitConverterEndiness.Big);
                // The 0x80 marker always fits, because fewer than 64 bytes are buffered on entry.
                m_Buffer[m_CurrentLength++] = (byte)0x80;
                // If no room is left for the length field, the block is zero-filled and
                // compressed, and padding continues in a fresh block. With an 8-byte tl, 60
                // buffered bytes put the marker at 60, and 61 > 56 forces a second block; with 55
                // bytes the marker ends at 56 and the length still fits.
                if (m_CurrentLength > (m_Buffer.Length - tl.Length))
                {
                    while (m_CurrentLength < (m_Buffer.Length))
                    {
                        m_Buffer[m_CurrentLength++] = 0;
                    }
                    Compress(m_Buffer, 0);
                    m_CurrentLength = 0;
                }
                // Zero-fills up to where the length field starts.
                while (m_CurrentLength < (m_Buffer.Length - tl.Length))
                {
                    m_Buffer[m_CurrentLength++] = 0;
                }
                //  #2: Datenlänge als 64bit Integer anhängen
                // Daten-Länge als UInt64
                Buffer.BlockCopy(tl, 0, m_Buffer, m_Buffer.Length - tl.Length, tl.Length);
                // Letzter Verarbeitungsschritt:
                Compress(m_Buffer, 0);

                // Chiffrat kopieren
                Byte[] ret = new Byte[32];
                // Each state word becomes four bytes at offset i * 4, word 0 first, giving the
                // 32-byte digest.
                for (int i = 0; i < 8; ++i)
                {
                    byte[] m = BitConverterEx.GetBytes(m_State[i], BitConverterEndiness.Big);
                    Buffer.BlockCopy(m, 0, ret, (i << 2), 4);
                }
                return ret;
            }
            catch (CryptoException)
            {
                throw;
            }
            catch (Exception e)
            {
                throw new CryptoException("Unerwartete Ausnahme"
                    , "SHA256Algorithm.OnFinish"
                    , e);
            }
        }

        /// <summary>
        /// How many bytes are processed at a time.
        /// </summary>
        private Byte[] m_Buffer = new Byte[64];

        /// <summary>
        /// Eine einzelne Iteration.
        /// </summary>
        /// <param name="buffer">Puffer mit Daten.</param>
        /// <param name="offset">Beginn angezeigter Bereich.</param>
        private void Compress(Byte[] buffer, int offset)
        {
            // Processes one 64-byte block starting at offset; both callers supply 64 readable
            // bytes.
            try
            {
                // Berechnungsvariablen:
                for (int i = 0; i < 8; ++i)
                {
                    // Working on a copy keeps m_State at its pre-block values for the feed-forward
                    // at the end.
                    s[i] = m_State[i];
                }
                // The first 16 schedule words are read 4 bytes apart using
                // BitConverterEndiness.Big.
                w[0] = BitConverterEx.ToUInt32(buffer, offset, BitConverterEndiness.Big);
                w[1] = BitConverterEx.ToUInt32(buffer, offset + 4, BitConverterEndiness.Big);
                w[2] = BitConverterEx.ToUInt32(buffer, offset + 8, BitConverterEndiness.Big);
                w[3] = BitConverterEx.ToUInt32(buffer, offset + 12, BitConverterEndiness.Big);
                w[4] = BitConverterEx.ToUInt32(buffer, offset + 16, BitConverterEndiness.Big);
                w[5] = BitConverterEx.ToUInt32(buffer, offset + 20, BitConverterEndiness.Big);
                w[6] = BitConverterEx.ToUInt32(buffer, offset + 24, BitConverterEndiness.Big);
                w[7] = BitConverterEx.ToUInt32(buffer, offset + 28, BitConverterEndiness.Big);
                w[8] = BitConverterEx.ToUInt32(buffer, offset + 32, BitConverterEndiness.Big);
                w[9] = BitConverterEx.ToUInt32(buffer, offset + 36, BitConverterEndiness.Big);
                w[10] = BitConverterEx.ToUInt32(buffer, offset + 40, BitConverterEndiness.Big);
                w[11] = BitConverterEx.ToUInt32(buffer, offset + 44, BitConverterEndiness.Big);
                w[12] = BitConverterEx.ToUInt32(buffer, offset + 48, BitConverterEndiness.Big);
                w[13] = BitConverterEx.ToUInt32(buffer, offset + 52, BitConverterEndiness.Big);
                w[14] = BitConverterEx.ToUInt32(buffer, offset + 56, BitConverterEndiness.Big);
                w[15] = BitConverterEx.ToUInt32(buffer, offset + 60, BitConverterEndiness.Big);
                // t1 and t2 are the two temporaries each round combines into new values.
                UInt32 t1, t2;
                // Each of w[16..63] mixes four earlier words: w[i-15] through FastRor amounts 7
                // and 18 with a shift of 3, and w[i-2] through 17 and 19 with a shift of 10. uint
                // addition wraps modulo 2^32 in the default unchecked context.
                for (int i = 16; i < 64; ++i)
                {
                    w[i] =
                        (BitConverterEx.FastRor(w[i - 2], 17) ^
                        BitConverterEx.FastRor(w[i - 2], 19) ^
                        (w[i - 2] >> 10)) +
                        w[i - 7] +
                        (BitConverterEx.FastRor(w[i - 15], 7) ^
                        BitConverterEx.FastRor(w[i - 15], 18) ^
                        (w[i - 15] >> 3)) +
                        w[i - 16];
                }
                // Runs eight unrolled rounds per iteration. Instead of shifting eight variables
                // each round, the roles of s[0..7] rotate: t1 is added into the slot acting as d,
                // and t1 + t2 goes into the slot acting as h, which becomes the new a. After eight
                // rounds every slot is back in its first role, so stepping by 8 covers all 64
                // rounds; reordering these lines breaks the rotation.
                for (int i = 0; i < 64; i += 8)
                {
                    // t1 sums h (s[7]), e (s[4]) mixed by FastRor 6, 11 and 25, the choose step
                    // written as g ^ (e & (f ^ g)), K[i] and w[i]. t2 mixes a (s[0]) by FastRor 2,
                    // 13 and 22 and adds the majority step ((a | b) & c) | (a & b).
                    t1 = s[7] + (BitConverterEx.FastRor(s[4], 6) ^ BitConverterEx.FastRor(s[4], 11) ^ BitConverterEx.FastRor(s[4], 25)) + (s[6] ^ (s[4] & (s[5] ^ s[6]))) + K[i] + w[i];
                    t2 = (BitConverterEx.FastRor(s[0], 2) ^ BitConverterEx.FastRor(s[0], 13) ^ BitConverterEx.FastRor(s[0], 22)) + ((s[0] | s[1]) & s[2] | s[0] & s[1]);
                    s[3] += t1;
                    s[7] = t1 + t2;
                    // The new a now sits in s[7], so e is s[3] and h is s[6] for this round.
                    t1 = s[6] + (BitConverterEx.FastRor(s[3], 6) ^ BitConverterEx.FastRor(s[3], 11) ^ BitConverterEx.FastRor(s[3], 25)) + (s[5] ^ (s[3] & (s[4] ^ s[5]))) + K[i + 1] + w[i + 1];
                    t2 = (BitConverterEx.FastRor(s[7], 2) ^ BitConverterEx.FastRor(s[7], 13) ^ BitConverterEx.FastRor(s[7], 22)) + ((s[7] | s[0]) & s[1] | s[7] & s[0]);
                    s[2] += t1;
                    s[6] = t1 + t2;
                    t1 = s[5] + (BitConverterEx.FastRor(s[2], 6) ^ BitConverterEx.FastRor(s[2], 11) ^ BitConverterEx.FastRor(s[2], 25)) + (s[4] ^ (s[2] & (s[3] ^ s[4]))) + K[i + 2] + w[i + 2];
                    t2 = (BitConverterEx.FastRor(s[6], 2) ^ BitConverterEx.FastRor(s[6], 13) ^ BitConverterEx.FastRor(s[6], 22)) + ((s[6] | s[7]) & s[0] | s[6] & s[7]);
                    s[1] += t1;
                    s[5] = t1 + t2;
                    t1 = s[4] + (BitConverterEx.FastRor(s[1], 6) ^ BitConverterEx.FastRor(s[1], 11) ^ BitConverterEx.FastRor(s[1], 25)) + (s[3] ^ (s[1] & (s[2] ^ s[3]))) + K[i + 3] + w[i + 3];
                    t2 = (BitConverterEx.FastRor(s[5], 2) ^ BitConverterEx.FastRor(s[5], 13) ^ BitConverterEx.FastRor(s[5], 22)) + ((s[5] | s[6]) & s[7] | s[5] & s[6]);
                    s[0] += t1;
                    s[4] = t1 + t2;
                    t1 = s[3] + (BitConverterEx.FastRor(s[0], 6) ^ BitConverterEx.FastRor(s[0], 11) ^ BitConverterEx.FastRor(s[0], 25)) + (s[2] ^ (s[0] & (s[1] ^ s[2]))) + K[i + 4] + w[i + 4];
                    t2 = (BitConverterEx.FastRor(s[4], 2) ^ BitConverterEx.FastRor(s[4], 13) ^ BitConverterEx.FastRor(s[4], 22)) + ((s[4] | s[5]) & s[6] | s[4] & s[5]);
                    s[7] += t1;
                    s[3] = t1 + t2;
                    t1 = s[2] + (BitConverterEx.FastRor(s[7], 6) ^ BitConverterEx.FastRor(s[7], 11) ^ BitConverterEx.FastRor(s[7], 25)) + (s[1] ^ (s[7] & (s[0] ^ s[1]))) + K[i + 5] + w[i + 5];
                    t2 = (BitConverterEx.FastRor(s[3], 2) ^ BitConverterEx.FastRor(s[3], 13) ^ BitConverterEx.FastRor(s[3], 22)) + ((s[3] | s[4]) & s[5] | s[3] & s[4]);
                    s[6] += t1;
                    s[2] = t1 + t2;
                    t1 = s[1] + (BitConverterEx.FastRor(s[6], 6) ^ BitConverterEx.FastRor(s[6], 11) ^ BitConverterEx.FastRor(s[6], 25)) + (s[0] ^ (s[6] & (s[7] ^ s[0]))) + K[i + 6] + w[i + 6];
                    t2 = (BitConverterEx.FastRor(s[2], 2) ^ BitConverterEx.FastRor(s[2], 13) ^ BitConverterEx.FastRor(s[2], 22)) + ((s[2] | s[3]) & s[4] | s[2] & s[3]);
                    s[5] += t1;
                    s[1] = t1 + t2;
                    t1 = s[0] + (BitConverterEx.FastRor(s[5], 6) ^ BitConverterEx.FastRor(s[5], 11) ^ BitConverterEx.FastRor(s[5], 25)) + (s[7] ^ (s[5] & (s[6] ^ s[7]))) + K[i + 7] + w[i + 7];
                    t2 = (BitConverterEx.FastRor(s[1], 2) ^ BitConverterEx.FastRor(s[1], 13) ^ BitConverterEx.FastRor(s[1], 22)) + ((s[1] | s[2]) & s[3] | s[1] & s[2]);
                    s[4] += t1;
                    s[0] = t1 + t2;
                }
                // Rechenwerte kopieren
                m_State[0] += s[0];
                // Adding the working values to the pre-block state yields the chaining value for
                // the next block, or the final digest.
                m_State[1] += s[1];
                m_State[2] += s[2];
                m_State[3] += s[3];
                m_State[4] += s[4];
                m_State[5] += s[5];
                m_State[6] += s[6];
                m_State[7] += s[7];
            }
            catch (CryptoException)
            {
                throw;
            }
            catch (Exception e)
            {
                throw new CryptoException("Unerwartete Ausnahme"
                    , "SHA256Algorithm.Compress"
                    , e);
            }
        }

        #region Compress Performance Optimizations
        /// <summary>
        /// Keeping the scratch arrays as fields lets Compress allocate nothing per block; their
        /// contents only matter during one call.
        /// </summary>
        private UInt32[] s = new UInt32[8]; //256 bit storage
        /// <summary>
        /// Holds 64 schedule words, one per round.
        /// </summary>
        private UInt32[] w = new UInt32[64]; //2048 bit storage

        /// <summary>
        /// These are the 64 SHA-256 round constants, read as K[i] to K[i + 7] in Compress.
        /// </summary>
        private static readonly uint[] K =
    		{
	    		0x428a2f98,0x71374491,0xb5c0fbcf,0xe9b5dba5,0x3956c25b,0x59f111f1,0x923f82a4,0xab1c5ed5
		    	,0xd807aa98,0x12835b01,0x243185be,0x550c7dc3,0x72be5d74,0x80deb1fe,0x9bdc06a7,0xc19bf174
    			,0xe49b69c1,0xefbe4786,0x0fc19dc6,0x240ca1cc,0x2de92c6f,0x4a7484aa,0x5cb0a9dc,0x76f988da
			    ,0x983e5152,0xa831c66d,0xb00327c8,0xbf597fc7,0xc6e00bf3,0xd5a79147,0x06ca6351,0x14292967
		    	,0x27b70a85,0x2e1b2138,0x4d2c6dfc,0x53380d13,0x650a7354,0x766a0abb,0x81c2c92e,0x92722c85
	    		,0xa2bfe8a1,0xa81a664b,0xc24b8b70,0xc76c51a3,0xd192e819,0xd6990624,0xf40e3585,0x106aa070
    			,0x19a4c116,0x1e376c08,0x2748774c,0x34b0bcb5,0x391c0cb3,0x4ed8aa4a,0x5b9cca4f,0x682e6ff3
    			,0x748f82ee,0x78a5636f,0x84c87814,0x8cc70208,0x90befffa,0xa4506ceb,0xbef9a3f7,0xc67178f2
	    	};

        #endregion

    }
}
