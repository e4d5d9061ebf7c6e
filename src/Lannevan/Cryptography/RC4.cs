/*
 * Two in-place RC4 implementations over byte arrays. Each builds a 256-byte permutation from the
 * key, repeated cyclically, and XORs the data with a keystream drawn from that permutation, so the
 * same call both encrypts and decrypts. RC4Processor keeps the permutation and its two indices
 * between Process calls, so data can be handled in chunks, and Reset restarts the keystream.
 * RC4.ProcessBytes rebuilds everything on each call and always starts a fresh keystream.
 */
using System;
using System.Security.Cryptography;

namespace Lannevan.Cryptography
{
    /// <summary>
    ///   RC4 processor (to encrypt/decrypt a byte array).
    /// </summary>
    public class RC4Processor
    {
        /// <summary>
        /// Holds a private copy of the key bytes, so later changes to the caller's array have no
        /// effect.
        /// </summary>
        private byte[] m_Key;
        /// <summary>
        /// The permutation is set only by Reset, which is why HasKey tests it.
        /// </summary>
        private byte[] m_KeyState;
        /// <summary>
        /// These keystream indices persist across Process calls and go back to zero on Reset.
        /// </summary>
        private int m_I;
        private int m_J;

        #region Construction
        public RC4Processor(byte[] key)
        {
            SetKey(key);
        }

        public RC4Processor(byte[] buffer, int offset, int count)
        {
            SetKey(buffer, offset, count);
        }
        #endregion

        #region Key
        public void SetKey(byte[] value)
        {
            SetKey(value, 0, value.Length);
        }

        /// <summary>
        /// Validates the range, copies that slice of the array, and rebuilds the permutation, so
        /// any keystream in progress is discarded.
        /// </summary>
        public void SetKey(byte[] value, int offset, int count)
        {
            if (value == null)
                throw new ArgumentNullException("value");
            if (offset < 0)
                throw new ArgumentOutOfRangeException("offset", "Parameter offset can only be positive.");
            if (count < 0)
                throw new ArgumentOutOfRangeException("count", "Parameter count can only be positive.");
            if (offset + count > value.Length)
                throw new ArgumentException("Read befind data. Offset/Count are set to read behind array bounds.");

            m_Key = new byte[count];
            Array.Copy(value, offset, m_Key, 0, count);

            Reset();
        }

        public byte[] GetKey()
        {
            byte[] value = new byte[m_Key.Length];
            Array.Copy(m_Key, value, m_Key.Length);
            return value;
        }

        public bool HasKey
        {
            get { return (m_KeyState != null); }
        }

        public int KeyLength
        {
            get
            {
                if (m_Key != null)
                    return m_Key.Length;
                else
                    return 0;
            }
        }
        #endregion

        public void Reset()
        {
            if (m_Key == null)
                throw new InvalidOperationException("Key is not set.");
            // Fails before any state changes when no key has been set.
            m_KeyState = new byte[256];
            byte[] key = new byte[256];
            int i = 0;
            int j = 0;
            int length = m_Key.Length;
            for (i = 0; i < 0x100; i++)
            {
                m_KeyState[i] = (byte)i;
                // Repeats the key cyclically: with a 5-byte key, slot 7 gets key byte 7 % 5 = 2.
                // An empty key makes this modulo divide by zero.
                key[i] = m_Key[i % length];
            }
            for (i = 0; i < 0x100; i++)
            {
                j = ((j + m_KeyState[i]) + key[i]) % 0x100;
                byte temp = m_KeyState[i];
                m_KeyState[i] = m_KeyState[j];
                m_KeyState[j] = temp;
            }
            m_I = 0;
            m_J = 0;
        }

        public void Process(byte[] buffer, int offset, int count)
        {
            // Continues from the saved indices and permutation, so processing 10 bytes and then 6
            // gives the same output as processing 16 in one call.
            for (int end = offset + count, index = offset; index < end; index++)
            {
                m_I = (m_I + 1) % 0x100;
                m_J = (m_J + m_KeyState[m_I]) % 0x100;
                int temp = m_KeyState[m_I];
                m_KeyState[m_I] = m_KeyState[m_J];
                m_KeyState[m_J] = (byte)temp;
                temp = (m_KeyState[m_I] + m_KeyState[m_J]) % 0x100;
                buffer[index] ^= m_KeyState[temp];
            }
        }
    }

    public static class RC4
    {
        /// <summary>
        ///   Processes a byte array in place with the given key.
        /// </summary>
        public static void ProcessBytes(byte[] value, byte[] key)
        {
            if (value == null)
                throw new ArgumentNullException("value");
            if (key == null)
                throw new ArgumentNullException("key");

            byte[] S = new byte[256];
            byte[] T = new byte[256];
            int i, j;

            int keyLength = key.Length;

            // S and T are derived from key
            for (i = 0; i < 256; i++)
            {
                S[i] = (byte)i;
                // Uses the same cyclic key expansion as RC4Processor.Reset, and a zero-length key
                // likewise makes the modulo throw.
                T[i] = key[i % keyLength];
            }

            j = 0;
            for (i = 0; i < 256; i++)
            {
                j = (j + S[i] + T[i]) % 256;
                byte temp = S[i];
                S[i] = S[j];
                S[j] = temp;
            }

            // The keystream starts over on every call, so calling twice with the same key restores
            // the original bytes.
            i = j = 0;
            for (int x = 0; x < value.Length; x++)
            {
                i = (i + 1) % 256;
                j = (j + S[i]) % 256;
                byte temp = S[i];
                S[i] = S[j];
                S[j] = temp;
                int t = (S[i] + S[j]) % 256;
                value[x] ^= S[t];
            }
        }
    }
}
