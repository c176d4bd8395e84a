/*
 * Interns strings into 1-based integer ids. IndexOfOrAdd and IndexOfOrWasAdded return an existing
 * id or append the value, and Get maps an id back to its string. The dictionary and the list
 * always grow together, so a value's id equals its list position plus one. Only the ordered list
 * is serialized, and UnPack rebuilds both lookups from it, so every id is the same after the round
 * trip.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ProtoBuf;

namespace RALROZA.Model
{
   /// <summary>
   /// Data size optimization:
   /// Title values are strings, as is the index of those values.
   /// Large amounts of titles create large amounts of title strings, 
   /// but a small index of values.
   /// 
   /// This maintains the index of strings but leaves out the actual values
   /// and depends on the TitleId list to represent them.
   /// </summary>
   [ProtoContract]
   public class PanCollection : Common.IPanCollection, Common.IModel
   {
      [ProtoMember(1)]
      private string[] compressed = new string[0];
      private Dictionary<string, int> stringLookup;    // Value to id lookup
      private List<string> indexedValue;               // Id to value lookup

      [ProtoBeforeSerialization]
      private void Pack()
      {
         compressed = indexedValue.ToArray();
      }

      [ProtoAfterDeserialization]
      private void UnPack()
      {
         // Ids are taken from array positions and appended to the current lookups, so the target
         // should be empty; a string already present, or repeated in the array, makes
         // Dictionary.Add throw.
         if ( compressed == null )
            return;
         for ( int index = 0; index < compressed.Count(); index++ )
         {
            stringLookup.Add( compressed[index], index + 1 );
            indexedValue.Add( compressed[index] );
         }
      }

      public PanCollection()
      {
         this.stringLookup = new Dictionary<string, int>();
         this.indexedValue = new List<string>();
      }

      /// <summary>
      /// A deserialized instance is built through the parameterless constructor, so it uses the
      /// default string comparer rather than one passed here.
      /// </summary>
      public PanCollection( IEqualityComparer<string> comparer )
      {
         stringLookup = new Dictionary<string, int>( comparer );
         indexedValue = new List<string>();
      }

      public void Load( IEnumerable<string> initialCollection )
      {
         compressed = initialCollection.ToArray();
         UnPack();
      }

      public int Max()
      {
         return stringLookup.Count;
      }

      public bool Contains( string value )
      {
         // Linear scan of the list using default string equality, not the dictionary's comparer.
         return indexedValue.Contains( value );
      }

      public int IndexOfOrAdd( string value )
      {
         int id;
         return stringLookup.TryGetValue( value, out id ) ? id : InsertNewItem( value );
      }

      private int InsertNewItem( string value )      // Add to title index, returns index
      {
         // The new id is the count before adding plus one, and the count after adding equals it:
         // on an empty collection "a" gets 1, then "b" gets 2.
         stringLookup.Add( value, stringLookup.Count + 1 );
         indexedValue.Add( value );
         return stringLookup.Count;
      }

      public bool IndexOfOrWasAdded( string value, out int indexValue )
      {
         if ( stringLookup.TryGetValue( value, out indexValue ) )
            return false;
         indexValue = InsertNewItem( value );
         return true;
      }

      public string Get( int id )
      {
         // Ids start at 1, so 0, negative ids and anything past Max return null.
         return id > 0 && id <= Max() ? indexedValue[id - 1] : null;
      }

      /// <summary>
      /// Returns the indexed value by index order. (non destructive)
      /// </summary>
      /// <returns></returns>
      public string[] ToArray()
      {
         return indexedValue.ToArray();
      }

      /// <summary>
      /// Returns the value to id lookup. (non destructive)
      /// </summary>
      /// <returns></returns>
      public Dictionary<string, int> ToDictionary()
      {
         // Hands out the internal dictionary itself, so changes made through it alter this
         // collection.
         return this.stringLookup;
      }

      public void AppendToStringBuilder( System.Text.StringBuilder sb )
      {
         sb.AppendFormat( "{{ Count:{0}, Values:[{1}] }}", indexedValue.Count, string.Join( ", ", indexedValue ) );
      }
   }
}
