/*
 * Maps string names to ByteArray values held in a Hashtable. Equality and hashing both go by the
 * stored contents rather than by reference. ToString prints every pair as name:hex inside
 * parentheses.
 */
namespace Galsabex.Payments.Core
{
using System;
using System. Collections;
using System. Text;

/// <summary>
/// A named collection of ByteArray values.
/// </summary>
[Serializable]
[System.Diagnostics.DebuggerStepThrough]
public class ByteArrayCollection
    {
        IDictionary collection_ = new Hashtable();

        public ByteArray this[string name]
        {
            get
            {
                return (ByteArray)collection_[name];
            }

            set
            {
                // A null value removes the entry rather than storing it, so the table never holds
                // nulls and the getter returns null for both absent and cleared names.
                if ( value != null )
                {
                    collection_[name] = value;
                }
                else
                {
                    collection_.Remove(name);
                }
            }
        }

        public override bool Equals(Object obj)
        {
            bool result= false;
            ByteArrayCollection other= (obj as ByteArrayCollection);
            // The counts must match first; after that, checking every key of this table against
            // the other is enough, since a key missing from the other yields null and
            // ByteArray.Equals(null) is false.
            if ((other != null) && (collection_.Count == other.collection_.Count))
            {
                result = true;
                foreach ( string key in collection_.Keys )
                {
                    if ( ! collection_[key].Equals(other.collection_[key])  )
                    {
                        result= false;
                    }
                }
            }
            return result;
        }

        public override int GetHashCode()
        {
            // Built from the contents, as Equals compares them, in an order-free way since
            // Hashtable order is not defined; equal collections hash alike.
            int hash = collection_.Count;
            foreach ( DictionaryEntry entry in collection_ )
            {
                hash ^= entry.Key.GetHashCode() ^ entry.Value.GetHashCode();
            }
            return hash;
        }

        public override string ToString()
        {
            string s = "(";
            bool first = true;
            // Keys come out in Hashtable order, which is not defined, so two equal collections may
            // print their pairs in different orders; e.g. one entry "k" holding 0x01, 0xAB prints
            // (k:01AB).
            foreach (string key in collection_.Keys )
            {
                if ( !first )
                {
                    s += ", ";
                }
                s +=  key + ":";
                s += ((ByteArray)collection_[key]).ToString();
                first = false;
            }
            s += ")";

            return s;
        }

    }
}
