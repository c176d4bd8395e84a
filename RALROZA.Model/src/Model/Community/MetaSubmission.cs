/*
 * The searchable content of a form submission: the term id at each position of its text, stored
 * in MValue as JSON then Base64 (Encode before writing, Decode after reading), with the document
 * (page) it is on and its form definition.
 */
using System;
using System.IO;
using System.Text.Json;
using RALROZA.Model.Interfaces.Community;
using SQLite;

namespace Model.Community
{
    public class MetaSubmission : IMetaSubmission
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }

        [Indexed]
        public int SubmissionId { get; set; }

        [Indexed]
        public int DocumentId { get; set; }

        public int UserFormDefinitionId { get; set; }

        [MaxLength(65536)]
        public string MValue { get; set; }

        [Ignore]
        public int[] Content { get; set; }

        public void Encode()
        {
            var stream = new MemoryStream();

            JsonSerializer.Serialize<int[]>(stream, Content);

            MValue = Convert.ToBase64String(stream.ToArray());

            stream.Close();
        }

        public void Decode()
        {
            var stream = new MemoryStream(Convert.FromBase64String(MValue));

            Content = JsonSerializer.Deserialize<int[]>(stream);

            stream.Close();
        }
    }
}
