/*
 * Records one change action for the log stored with SQLite-net: an auto-numbered row with an
 * action id, a UTC timestamp, the kind of table and modification involved, the guid of the
 * affected user content and its serialized bytes. The mapper ignores the enums and the Guid, so
 * the enums are persisted through byte-array twin properties and the guid through its string form.
 * AppendToStringBuilder deserializes the stored bytes back into a model to write a readable dump.
 */
using Newtonsoft.Json;
using RALROZA.Common;
using RALROZA.Model.Attributes;
using RALROZA.Model.Interfaces.MetaUserContent;
using System.Linq.Expressions;
using System.Text;

using RALROZA.Utility;

using RALROZA.Model.Interfaces;


namespace RALROZA.Model.sqlitenet.MetaUserContent
{
    public class MetaActions : IMetaActions
    {
        [SQLite.PrimaryKey, SQLite.AutoIncrement]
        public int Id { get; set; }

        [SQLite.Indexed]
        public int ActionId { get; set; }

        [SQLite.Indexed]
        [SpecifyDateTime(DateTimeKind.Utc)]
        public DateTime lastUpdateUTC { get; set; }

        [SQLite.Ignore]
        public TableRef ActionType { get; set; }
        /// <summary>
        /// The getter always writes eight bytes. The setter accepts only an eight-byte array and
        /// reads its first four bytes as an int, so null or any other length maps to 0.
        /// </summary>
        public byte[] _ActionType
        {
            get
            {
                return BitConverter.GetBytes((long)ActionType);
            }
            set
            {
                ActionType = (TableRef)(value == null || value.Length != 8 ? 0 : BitConverter.ToInt32(value, 0));
            }
        }

        [SQLite.Ignore]
        public ModificationType Modification { get; set; }
        public byte[] _Modification
        {
            get
            {
                return BitConverter.GetBytes((long)Modification);
            }
            set
            {
                Modification = (ModificationType)(value == null || value.Length != 8 ? 0 : BitConverter.ToInt32(value, 0));
            }
        }

        public byte[] SerializedUC { get; set; }


        [SQLite.Indexed]
        public string PsudoGuid
        {
            get
            {
                return UCGuid.ToString();
            }
            set {
                // Guid.Parse throws on null or on text that is not a guid, so a row must hold a
                // valid value when it is read.
                UCGuid = Guid.Parse(value);
            }
        }

        [SQLite.Ignore]
        public Guid UCGuid {get;set;}



        /// <summary>
        /// Copies just the Id; every other field keeps its default.
        /// </summary>
        public MetaActions(IMetaActions action)
        {
            this.Id =  action.Id;
        }

 

        public MetaActions()
        {
            
        }

        public void AppendToStringBuilder(StringBuilder sb)
        {
            sb.Append("{");
            sb.AppendFormat("\n\t Id:{0},\n\tActionId:{1},\n\tlastUpdateUTC:'{2}',\n\tActionType:'{3}',\n\tModification: '{4},\n\tUCGuid:{5},\n\tUserContent:"
                , Id, ActionId, lastUpdateUTC, ActionType, Modification, PsudoGuid);

            // The stored ActionType decides how SerializedUC is read; a null result appends a
            // notice instead of the content.
            var model= new RowSerializer().Deserialize(this.ActionType, this.SerializedUC);

            if( model == null )
            {
                sb.Append("Unreconized UserContent check data integrity");
            }
            else
            {
                model.AppendToStringBuilder(sb);
            }

            sb.Append("}");
        }
    }
}
