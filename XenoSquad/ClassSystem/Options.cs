/*
 * Holds a fixed number of option slots, each pairing an OptionType with an item id, with copy,
 * equality and hashing that work slot by slot. Callers read and write slots through the indexer or
 * enumerate them in order.
 */
using System.Collections;
using System.Collections.Generic;

namespace XenoSquad.ClassSystem
{
    public struct Option
    {
        public OptionType Type { get; set; }
        public int ItemId { get; set; }
    }

    public class Options : IEnumerable<Option>
    {
        /// <summary>
        /// The length is set in the constructor and never changes, so any index outside 0 to
        /// Length-1 throws.
        /// </summary>
        readonly Option[] _list;

        public int Length { get { return _list.Length; } }

        public Options(int options)
        {
            _list = new Option[options];
        }

        public Options Copy()
        {
            Options copy = new Options(_list.Length);
            for (int i = 0; i < _list.Length; i++)
            {
                // Option is a struct, so assignment copies each slot and the copy shares no slot
                // state with this instance.
                copy._list[i] = _list[i];
            }

            return copy;
        }

        public override bool Equals(object obj)
        {
            bool r = false;
            Options oObj = obj as Options;
            if (oObj != null)
            {
                // Sets of different lengths are never equal; sets of equal length are compared
                // slot by slot using the struct's field-wise Equals.
                if (oObj._list.Length == _list.Length)
                {
                    r = true;
                    for (int i = 0; i < _list.Length; i++)
                        if (!oObj._list[i].Equals(_list[i]))
                        {
                            r = false;
                            break;
                        }
                }
            }

            return r;
        }

        public override int GetHashCode()
        {
            //len
            //[len bit][ 8bit | 16bit   ]
            //type     itemid
            int r = _list.Length;

            foreach (Option o in _list)
            {
                // Example: Length 2 with slots (type 1, item 5) and (type 0, item 7) gives 2 ^ (1
                // ^ 5) = 6, then 6 ^ (0 ^ 7) = 1.
                r ^= ((int)o.Type ^ o.ItemId);
            }

            return r;
        }

        public Option this[int i]
        {
            get { return _list[i]; }
            set { _list[i] = value; }
        }


        #region IEnumerable<Option> Members

        public IEnumerator<Option> GetEnumerator()
        {
            foreach (Option o in _list)
                yield return o;
        }

        #endregion

        #region IEnumerable Members

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        #endregion
    }
}
