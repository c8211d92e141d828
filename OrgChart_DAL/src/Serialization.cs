/*
 * Turns an object graph into bytes with BinaryFormatter and back again; it is used to keep the
 * chart in the session.
 */
namespace OrgChart_DAL
{
    using System.IO;
    using System.Runtime.Serialization.Formatters.Binary;

    /// <summary>Binary form of the chart kept in the session.</summary>
    public static class Serialization
    {
        public static byte[] Serialize(object obj)
        {
            using (MemoryStream stream = new MemoryStream())
            {
                new BinaryFormatter().Serialize(stream, obj);
                return stream.ToArray();
            }
        }

        public static object DeSerialize(byte[] data)
        {
            // Null or empty input yields null instead of a deserialization error, so a session
            // with no stored chart reads as no chart.
            if (data == null || data.Length == 0)
            {
                return null;
            }
            using (MemoryStream stream = new MemoryStream(data))
            {
                return new BinaryFormatter().Deserialize(stream);
            }
        }
    }
}
