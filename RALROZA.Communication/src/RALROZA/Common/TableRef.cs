using System;

namespace RALROZA.Common
{
	/// <summary>
	/// A table of a book file or of the user content, one bit each, so several tables combine into one
	/// value (a chunk request, ComPipeline.SetRows and DeleteRows split the value with HasFlag). Stored as a
	/// 64-bit value. The update path skips Spine and refreshes it whole; the meta action rows keep their
	/// table in 32 bits.
	/// Other spellings of one table share its value: the table shells blob is read as TableShells under
	/// BookShell, VersionInfoTable, BOOK_SHELLS, BOOK and META; the update path calls the Spine TABLE and
	/// BOOK_TABLE and the Header TITLE_TABLE; the per-user Document rows of a download are BookTable;
	/// the two title mapping tables read by FetchTitleMappings are the pan tables (stored in TitleDocIdRef
	/// and TitleResource); EffectiveCodesCrossmap is the large rendition table of the older download path,
	/// where a fresh download starts (A). The first name of each value is the one ToString gives.
	/// </summary>
	[Flags]
	public enum TableRef : long
	{
		NONE = 0,

		Document = 1L << 0,
		DOCUMENT = Document,
		BookTable = Document,
		Header = 1L << 1,
		HEADER = Header,
		TITLE_TABLE = Header,
		Term = 1L << 2,
		Field = 1L << 3,
		FieldToTerm = 1L << 4,
		AggTerm = 1L << 5,
		BookMeta = 1L << 6,
		Resource = 1L << 7,
		REZPACK = Resource,
		ResourceMeta = 1L << 8,
		MetaDocument = 1L << 9,
		MetaTitle = 1L << 10,
		FieldRangeToDoc = 1L << 11,
		TitleDocIdRef = 1L << 12,
		Spine = 1L << 13,
		TABLE = Spine,
		BOOK_TABLE = Spine,
		TermToDoc = 1L << 14,
		TermToTitle = 1L << 15,
		TitleTerm = 1L << 16,
		TitleField = 1L << 17,
		TitleResource = 1L << 18,
		PanFromResource = TitleResource,
		EffectivePhrasesXref = TitleResource,
		UpdateInstructionCollection = 1L << 19,
		TableShells = 1L << 20,
		BookShell = TableShells,
		VersionInfoTable = TableShells,
		BOOK_SHELLS = TableShells,
		BOOK = TableShells,
		META = TableShells,
		Annotation = 1L << 21,
		ANNOTATION = Annotation,
		AnnotationRange = 1L << 22,
		AnnotationType = 1L << 23,
		AnnotationTransport = 1L << 24,
		GenericHistoryItem = 1L << 25,
		VersionMeta = 1L << 26,
		O_VersionMeta = VersionMeta,
		Favourite = 1L << 27,
		FAVE = Favourite,
		PanCollection = 1L << 28,
		PanFromDoc = PanCollection,
		EffectiveCodesXref = PanCollection,
		LastPositionForDoc = 1L << 29,
		SearchTerm = 1L << 30,
		AboutResource = 1L << 31,
		FullDocumentBuild = 1L << 32,
		EffectiveCodesCrossmap = 1L << 33,
		RENDITION = EffectiveCodesCrossmap,
		A = EffectiveCodesCrossmap,
		NonCanonicalIllustrations = 1L << 34,
		VERSION = 1L << 35
	}
}
