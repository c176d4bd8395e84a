/*
 * Converts one table row to protobuf bytes and back, choosing the concrete model type from the
 * TableRef value, because the bytes carry no type information of their own. Serialize and
 * Deserialize must map every table to the same class, or a round trip reads the bytes as the wrong
 * type. The PanCollection table and the three Title tables all share the PanCollection type. Any
 * table without a case gives null from both methods. Only members marked as protobuf fields reach
 * the bytes, so values kept only in the database are lost on the way through.
 */
using ProtoBuf;
using System.IO;
using RALROZA.Common;
using RALROZA.Model.Interfaces.MetaContent;

namespace RALROZA.Model
{
    public class RowSerializer : IRowSerializer
    {
        /// <summary>
        /// Each case casts with "as", so a model whose class does not match the table becomes null
        /// before it is written. The table argument alone decides the layout of the bytes.
        /// </summary>
        public byte[] Serialize(TableRef table, IModel model)
        {
            // The stream grows as the serializer writes. ToArray copies out exactly the bytes
            // written, and the using block disposes the stream on every path, including the early
            // null return.
            using (var ms = new MemoryStream())
            {
                switch (table)
                {
                    case TableRef.Document:
                        Serializer.Serialize(ms, model as Document);
                        break;
                    case TableRef.Annotation:
                        Serializer.Serialize(ms, model as Annotation);
                        break;
                    case TableRef.AnnotationRange:
                        Serializer.Serialize(ms, model as AnnotationRange);
                        break;
                    case TableRef.AnnotationType:
                        Serializer.Serialize(ms, model as AnnotationType);
                        break;
                    case TableRef.AggTerm:
                        Serializer.Serialize(ms, model as AggTerm);
                        break;
                    case TableRef.AnnotationTransport:
                        Serializer.Serialize(ms, model as AnnotationTransport);
                        break;
                    case TableRef.BookMeta:
                        Serializer.Serialize(ms, model as BookMeta);
                        break;
                    case TableRef.TitleDocIdRef:
                        Serializer.Serialize(ms, model as TitleDocIdRef);
                        break;
                    case TableRef.Favourite:
                        Serializer.Serialize(ms, model as Favourite);
                        break;
                    case TableRef.Field:
                        Serializer.Serialize(ms, model as Field);
                        break;
                    case TableRef.FieldToTerm:
                        Serializer.Serialize(ms, model as FieldToTerm);
                        break;
                    case TableRef.GenericHistoryItem:
                        Serializer.Serialize(ms, model as GenericHistoryItem);
                        break;
                    case TableRef.Header:
                        Serializer.Serialize(ms, model as Header);
                        break;
                    case TableRef.MetaDocument:
                        Serializer.Serialize(ms, model as MetaDocument);
                        break;
                    case TableRef.ResourceMeta:
                        Serializer.Serialize(ms, model as ResourceMeta);
                        break;
                    case TableRef.MetaTitle:
                        Serializer.Serialize(ms, model as MetaTitle);
                        break;
                    case TableRef.Resource:
                        Serializer.Serialize(ms, model as Resource);
                        break;
                    case TableRef.Term:
                        Serializer.Serialize(ms, model as Term);
                        break;
                    // Spine marks only Document as a protobuf field, so its primary key Id is not
                    // written. A Spine with Id 7 and Document 3 comes back from Deserialize with
                    // Id 0 and Document 3.
                    case TableRef.Spine:
                        Serializer.Serialize(ms, model as Spine);
                        break;
                    // TitleTerm, TitleField and TitleResource rows are written as PanCollection,
                    // not as their own classes. Deserialize mirrors this, so those tables always
                    // come back as a PanCollection.
                    case TableRef.PanCollection:
                    case TableRef.TitleTerm:
                    case TableRef.TitleField:
                    case TableRef.TitleResource:
                        Serializer.Serialize(ms, model as PanCollection);
                        break;
                    // TableShells writes its private TableShell list as field 1. Each entry carries
                    // a table and its maximum.
                    case TableRef.TableShells:
                        Serializer.Serialize(ms, model as TableShells);
                        break;
                    case TableRef.UpdateInstructionCollection:
                        Serializer.Serialize(ms, model as UpdateInstructionCollection);
                        break;
                    case TableRef.VersionMeta:
                        Serializer.Serialize(ms, model as VersionMeta);
                        break;
                    // Returning here skips ToArray, so an unmapped table gives null rather than an
                    // empty array. Callers must handle null.
                    default:
                        return null;
                }

                return ms.ToArray();
            }
        }

        /// <summary>
        /// The MemoryStream wraps the given array without copying it, and a null array throws in
        /// its constructor before any case is chosen. Protobuf matches fields by number only, so
        /// bytes produced for one table and read under another give an object of the wrong type
        /// with mismatched values.
        /// </summary>
        public RALROZA.Common.IModel Deserialize(TableRef table, byte[] model)
        {
            using (var ms = new MemoryStream(model))
            {
                // This switch must stay in step with the one in Serialize. Adding a table to one
                // and not the other breaks the round trip for that table.
                switch (table)
                {
                    case TableRef.Document:
                        return Serializer.Deserialize<Document>(ms);
                    case TableRef.Annotation:
                        return Serializer.Deserialize<Annotation>(ms);
                    case TableRef.AnnotationRange:
                        return Serializer.Deserialize<AnnotationRange>(ms);
                    case TableRef.AnnotationType:
                        return Serializer.Deserialize<AnnotationType>(ms);
                    case TableRef.AggTerm:
                        return Serializer.Deserialize<AggTerm>(ms);
                    case TableRef.AnnotationTransport:
                        return Serializer.Deserialize<AnnotationTransport>(ms);
                    case TableRef.BookMeta:
                        return Serializer.Deserialize<BookMeta>(ms);
                    case TableRef.TitleDocIdRef:
                        return Serializer.Deserialize<TitleDocIdRef>(ms);
                    case TableRef.Favourite:
                        return Serializer.Deserialize<Favourite>(ms);
                    case TableRef.Field:
                        return Serializer.Deserialize<Field>(ms);
                    case TableRef.FieldToTerm:
                        return Serializer.Deserialize<FieldToTerm>(ms);
                    case TableRef.GenericHistoryItem:
                        return Serializer.Deserialize<GenericHistoryItem>(ms);
                    case TableRef.Header:
                        return Serializer.Deserialize<Header>(ms);
                    case TableRef.MetaDocument:
                        return Serializer.Deserialize<MetaDocument>(ms);
                    case TableRef.ResourceMeta:
                        return Serializer.Deserialize<ResourceMeta>(ms);
                    case TableRef.MetaTitle:
                        return Serializer.Deserialize<MetaTitle>(ms);
                    case TableRef.Resource:
                        return Serializer.Deserialize<Resource>(ms);
                    case TableRef.Term:
                        return Serializer.Deserialize<Term>(ms);
                    case TableRef.Spine:
                        return Serializer.Deserialize<Spine>(ms);
                    // These four tables give a PanCollection here, matching the shared case in
                    // Serialize.
                    case TableRef.PanCollection:
                    case TableRef.TitleTerm:
                    case TableRef.TitleField:
                    case TableRef.TitleResource:
                        return Serializer.Deserialize<PanCollection>(ms);
                    case TableRef.TableShells:
                        return Serializer.Deserialize<TableShells>(ms);
                    case TableRef.UpdateInstructionCollection:
                        return Serializer.Deserialize<UpdateInstructionCollection>(ms);
                    case TableRef.VersionMeta:
                        return Serializer.Deserialize<VersionMeta>(ms);
                    // Unmapped tables give null without reading the stream.
                    default:
                        return null;
                }
            }
        }
    }
}
