/*
 * Two SQLite-net row types: A, keyed by a with b indexed, and AboutListResources, which holds
 * content per version and resource id.
 */
using SQLite;
using RALROZA.Model.Interfaces.Configuration;

namespace RALROZA.Model.sqlitenet.Configuration
{
    public class A : IA
    {
        [PrimaryKey]
        public int a { get; set; }

        [Indexed]
        public string b { get; set; }

        public A()
        {
        }
    }

    public class AboutListResources : IAboutListResources
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        public int VersionId { get; set; }
        public int ResourceId { get; set; }
        public string Content { get; set; }

        /// <summary>
        /// Leaves Id at 0 so that AutoIncrement assigns it on insert.
        /// </summary>
        public AboutListResources(int version, int resourceId, string content)
        {
            VersionId = version;
            ResourceId = resourceId;
            Content = content;
        }

        /// <summary>
        /// The parameterless constructor lets SQLite-net create rows when reading.
        /// </summary>
        public AboutListResources()
        { }
    }
}
