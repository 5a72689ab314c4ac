namespace Galsabex.Payments.Core
{
    using System;
    using System. Text;

    /// <summary>
    /// A wrapper for handling byte arrays in a standard way
    /// </summary>
    [Serializable]
    [System.Diagnostics.DebuggerStepThrough]
    public class ByteArray: ICloneable
    {
        /// <summary>
        /// store the contents
        /// </summary>
        private byte[] bytes_;

        /// <summary>
        /// construct an empty array
        /// </summary>
        public ByteArray()
        {
            bytes_= new byte[0];
        }

        /// <summary>
        /// Construct an array of a particular size pre-filled with some data
        /// </summary>
        /// <param name="size">the size of array to allocate</param>
        /// <param name="filler">the byte to fill it with</param>
        public ByteArray(int size, byte filler)
        {
            bytes_= new byte[size];
            // A new array is already all zeros, so the fill loop runs only for a non-zero filler.
            if (filler != 0)
            {
                for (int i= 0; i < size;  i++)
                {
                    bytes_[i]= filler;
                }
            }
        }

        /// <summary>
        /// Construct from another byte array (cloned)
        /// </summary>
        /// <param name="bytes">the array to copy into this object</param>
        public ByteArray(byte[] bytes)
        {
            bytes_= (byte[])bytes.Clone();
        }

        /// <summary>
        /// Factory to wrap a specific byte array
        /// </summary>
        /// <param name="bytes">the byte array to be wrapped</param>
        /// <param name="clone">specifies copy semantics when constructing (true=deep, false=shallow)</param>
        public ByteArray(byte[] bytes, bool clone)
        {
            if (clone)
            {
                bytes_= (byte[])bytes.Clone();
            }
            else
            {
                // No copy is made, so later changes through either reference are seen by both.
                bytes_= bytes;
            }
        }

        /// <summary>
        /// Construct from another byte array (cloned)
        /// </summary>
        /// <param name="byteArray">the array to copy into this object</param>
        public ByteArray(ByteArray byteArray)
        {
            bytes_= (byte[])byteArray.bytes_.Clone();
        }

        /// <summary>
        /// Construct from a single byte
        /// </summary>
        /// <param name="b">the value</param>
        public ByteArray(byte b)
        {
            this.bytes_= new byte[]{ b };
        }

        /// <summary>
        /// Parse a ByteArray from a hex string
        /// </summary>
        /// <param name="str">the hex data</param>
        /// <returns>a new ByteArray instance</returns>
        public static ByteArray Parse(string str)
        {
            // Both cases are accepted. A string of odd length is left-padded with one zero, so
            // "ABC" parses to bytes 0A BC. An empty string gives an empty array.
            string hex= str.ToUpper();
            int chars= hex.Length;

            if ( chars == 0 )
            {
                return new ByteArray();
            }
            else if ( chars % 2 != 0 )
            {
                chars++;
                hex = "0" + hex;
            }

            /**
             * Easier: build an (8-bit per) byte array based on (4-bit) hex digits and then pass it in:
             */
            ByteArray bytes = new ByteArray(chars/2, (byte)0);
            int i;
            for ( i = 0; i < chars; i++ )
            {
                int n = i/2;		// target array byte
                // m is 1 for the first digit of each pair, which supplies the high nibble, and 0
                // for the second digit, which supplies the low nibble.
                int m = (i+1) % 2;	// mod 0 == MOST sig fig here, so shift...

                // get the hex digit into an int:
                int digit = hex[i];
                if ( digit >= '0' && digit <= '9' )
                {
                    digit -= ((int)'0');
                }
                else if ( digit >= 'A' && digit <= 'F' )
                {
                    digit = 10 + digit - ((int)'A');
                }
                else
                {
                    digit = -1;
                }

                // Any character other than 0-9 or A-F, including whitespace and a "0x" prefix,
                // throws.
                if ( ( digit < 0 ) || ( digit > 15 ) )
                {
                    throw new System.ApplicationException("out-of-range hex digit");
                }

                // now shift & mask it in...
                if ( m != 0 )
                {
                    bytes[n] |= (byte)((digit<<4) & 0xF0);
                }
                else
                {
                    bytes[n] |= (byte)(digit);
                }
            }

            return bytes;
        }

        /// <summary>
        /// reset the content of this array
        /// </summary>
        public void Clear()
        {
            bytes_ = new byte[0];
        }

        /// <summary>
        /// This function creates a copy of the object holding its own copy of the bytes
        /// </summary>
        /// <returns>a duplicate object</returns>
        public object Clone()
        {
            return new ByteArray(this.bytes_);
        }

        /// <summary>
        /// return the byte array length
        /// </summary>
        public int Count
        {
            get
            {
                return bytes_.Length;
            }
        }

        /// <summary>
        /// utility method to copy contents to internal byte array or other type of array
        /// </summary>
        /// <param name="array">the target array</param>
        /// <param name="index">the starting index</param>
        public void CopyTo(System.Array array, int index)
        {
            bytes_.CopyTo(array, index);
        }

        /// <summary>
        /// test this object if equal to my self
        /// </summary>
        /// <param name="o">the object to test this against</param>
        /// <returns>true if equal</returns>
        public override bool Equals(object o)
        {
            bool equals= false;
            // Equality is by content and accepts either a raw byte[] or another ByteArray, so it
            // is not symmetric with byte[].Equals.
            byte[] otherBytes= (o as byte[]);
            if ( otherBytes == null )
            {
                ByteArray otherByteArray= (o as ByteArray);
                if ( otherByteArray != null )
                {
                    otherBytes= otherByteArray.bytes_;
                }
            }

            if (otherBytes != null)
            {
                int length= this.bytes_.Length;
                if (otherBytes.Length == length )
                {
                    equals= true;
                    // The loop stops at the first byte that differs.
                    for ( int i= 0; i < length && equals != false; i++ )
                    {
                        equals= ( this.bytes_[i] == otherBytes[i] );
                    }
                }
            }
            return equals;
        }

        /// <summary>
        /// return the object hash
        /// </summary>
        /// <returns>the hash of the contents</returns>
        public override int GetHashCode()
        {
            // The hash is computed as hash * 65599 + b in unchecked uint arithmetic, so the
            // contents decide the hash. Changing the bytes of an array that is already used as a
            // key changes its hash.
            uint hash= 0;
            byte b= 0;
            for ( int i= 0; i < bytes_.Length; i++ )
            {
                b = bytes_[i];
                hash = b + (hash<<6) + (hash<<16) - hash;
            }
            return (int)hash;
        }

        /// <summary>
        /// get my byte index indexer
        /// </summary>
        /// <param name="index">the byte index</param>
        /// <returns>the byte at the index</returns>
        public byte this[int index]
        {
            get
            {
                return bytes_[index];
            }

            set
            {
                bytes_[index] = value;
            }
        }

        /// <summary>
        /// This returns the internal array, not a copy, so writes through it change this object.
        /// </summary>
        public byte[] Bytes
        {
            get
            {
                return this.bytes_;
            }
        }

        /// <summary>
        /// get a copy of a sub-array starting at the specifed location
        /// </summary>
        /// <param name="startIndex">the index to start at</param>
        /// <param name="length">the number of bytes to copy</param>
        /// <returns>a ByteArray object containing the copied bytes or null on error</returns>
        public ByteArray SubArray(int startIndex, int length)
        {
            ByteArray subbuff= null;

            // A range that runs past the end returns null rather than throwing. A negative start
            // or length is not caught here and fails inside Array.Copy.
            if ( startIndex + length <= this.Count )
            {
                byte[] bytes = new byte[length];
                System.Array.Copy(this.bytes_, startIndex, bytes, 0, length);
                subbuff= new ByteArray(bytes);
            }

            return subbuff;
        }

        /// <summary>
        /// Append a byte to the current contents
        /// </summary>
        /// <param name="b">the byte to append</param>
        public void Append(byte b)
        {
            this.Append(new byte[]{ b });
        }

        /// <summary>
        /// Append a ByteArray to the current contents
        /// </summary>
        /// <param name="byteArray">the array</param>
        public void Append(ByteArray byteArray)
        {
            if ( byteArray != null )
            {
                this.Append(byteArray.bytes_);
            }
        }

        /// <summary>
        /// Append a byte array to the current contents
        /// </summary>
        /// <param name="bytes">the array</param>
        public void Append(byte[] bytes)
        {
            // Every append allocates a new buffer of the combined size and copies both parts, so
            // building a buffer byte by byte costs quadratic time.
            if ( ( bytes != null ) && ( bytes.Length > 0 ) )
            {
                // create a new buffer...
                byte[] newbytes = new byte[this.bytes_.Length+bytes.Length];
                // copy ours into it, then the append value...
                System.Array.Copy(this.bytes_, 0, newbytes, 0, this.bytes_.Length);
                System.Array.Copy(bytes, 0, newbytes, this.bytes_.Length, bytes.Length);
                // now save it in place...
                this.bytes_ = newbytes;
            }
        }

        /// <summary>
        /// Append a region of a byte array to the current contents
        /// </summary>
        /// <param name="bytes">the array</param>
        /// <param name="offset">start of region</param>
        /// <param name="length">length of region</param>
        public void Append(byte[] bytes, int offset, int length)
        {
            // If the region lies outside the source, or the length is zero or less, the call does
            // nothing without reporting it.
            if ( ( length > 0 ) && ( bytes != null ) && ( bytes.Length >= offset + length ) )
            {
                // create a new buffer...
                byte[] newbytes = new byte[this.bytes_.Length+length];
                // copy ours into it, then the append value...
                System.Array.Copy(this.bytes_, 0, newbytes, 0, this.bytes_.Length);
                System.Array.Copy(bytes, offset, newbytes, this.bytes_.Length, length);
                // now save it in place...
                this.bytes_ = newbytes;
            }
        }

        /// <summary>
        /// dump a string representation of this object in hex
        /// </summary>
        /// <returns>the string</returns>
        public override string ToString()
        {
            StringBuilder buffer = new StringBuilder();

            for (int i= 0; i < bytes_.Length; i++ )
            {
                // The output is upper-case hex with two characters per byte, which Parse can read
                // back.
                buffer.Append(bytes_[i].ToString("X2"));
            }
            return buffer.ToString();
        }
    }
}
