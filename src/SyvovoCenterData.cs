/*
 * Keeps an XML-serializable array of items keyed by a string ID, supports lookup,
 * insert-or-replace and removal, and passes loading and saving to XmlLoaderHelper. Items is the
 * only state. Every change replaces an element or rebuilds the array, and every lookup scans it in
 * order and takes the first match.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace RalleRa
{
    public class BaseData
    {
        [XmlElement("ID")]
        public string ID { get; set; }
    }

    public class BaseInfoData<T> where T : BaseData
    {
        [XmlElement("Item")]
        public T[] Items { get; set; }

        /// <summary>
        /// Scans in order and returns the first position whose ID equals id, or -1 when Items is
        /// null or nothing matches. id must not be null, because Equals is called on it.
        /// </summary>
        public int GetIndex(string id)
        {
            if (Items == null) return -1;

            for (int i = 0; i < Items.Length; i++)
            {
                if (id.Equals(Items[i].ID))
                    return i;
            }
            return -1;
        }

        public bool ContainsID(string id)
        {
            if (GetIndex(id) > -1) return true;

            return false;
        }

        public T GetData(string id)
        {
            if (Items == null) return default(T);

            foreach(T item in Items)
            {
                if (id.Equals(item.ID))
                {
                    return item;
                }
            }

            return default(T);
        }

        /// <summary>
        /// Tries gameType_culture first, then gameType alone, both lowercased: gameType "RA" with
        /// culture "en-US" looks up "ra_en-us", then "ra". IDs are compared case-sensitively, so
        /// stored IDs must be lowercase to be found.
        /// </summary>
        public T GetData(string gameType, string culture)
        {
            string id = gameType.ToLower() + "_" + culture.ToLower();
            T data = GetData(id);
            if(data == null)
            {
                return GetData(gameType.ToLower());
            }
            else
            {
                return data;
            }
        }

        /// <summary>
        /// Replaces the item with the same ID, or appends by copying into a longer array. It
        /// returns false and changes nothing when Items is null.
        /// </summary>
        public bool SetData(T data)
        {
            if (Items == null) return false;

            int index = GetIndex(data.ID);
            if(index > -1)
            {
                Items[index] = data;
            }
            else
            {
                List<T> list = new List<T>(Items);
                list.Add(data);
                Items = list.ToArray();
            }

            return true;
        }

        public bool Remove(T data)
        {
            if (Items == null) return false;

            // IndexOf uses T's Equals, which for BaseData is reference equality unless T overrides
            // it, so another object with the same ID is not found.
            int index = System.Array.IndexOf(Items, data);
            if (index < 0) return false;

            List<T> list = new List<T>(Items);
            list.RemoveAt(index);
            Items = list.ToArray();

            return true;
        }

        public static U LoadData<U>(string path)
        {
            return XmlLoaderHelper.LoadXML<U>(path);
        }

        public static U LoadData<U>(string path, string aesKey, string initializationVector)
        {
            return XmlLoaderHelper.LoadXML<U>(path, aesKey, initializationVector);
        }

        public bool SaveData(string path)
        {
            return XmlLoaderHelper.SaveData<BaseInfoData<T>>(path, this);
        }

        public bool SaveData(string path, string extension)
        {
            return XmlLoaderHelper.SaveData<BaseInfoData<T>>(path, extension, this);
        }

        public bool SaveData(string path, string secretKey, string initializationVector)
        {
            return XmlLoaderHelper.SaveData<BaseInfoData<T>>(path, this, secretKey, initializationVector);
        }

        public static U LoadByteData<U>(string byteData, string secretKey, string initializationVector)
        {
            return XmlLoaderHelper.LoadByteData<U>(byteData, secretKey, initializationVector);
        }
    }
}
