namespace RALROZA.Common
{
	/// <summary>
	/// Kind of a book resource or of an attachment (stored as an int in ResourceMeta). The handlers spell
	/// one kind several ways: an .mp4 attachment is MP4 or Video, and the native opener knows it as
	/// VIDEO_MP4; .mp3 is MP3, Mp3, AudioEffect or AUDIO_MP3; .pdf is PDF, Pdf or TEXT_PDF; .txt is TXT,
	/// Txt or Text; an unknown extension is Unknown or Invalid. ToString gives one of a value's names (the
	/// router builds media types such as image/PNG from it: Png or PNG alike, as media types ignore case).
	/// </summary>
	public enum ResourceType
	{
		Unknown = 0,
		Invalid = Unknown,
		Xhtml = 1,
		HTML = 2,
		Html = HTML,
		TXT = 3,
		Txt = TXT,
		Text = TXT,
		Base64 = 4,
		PNG = 5,
		Png = PNG,
		JPG = 6,
		Jpg = JPG,
		GIF = 7,
		Gif = GIF,
		SVG = 8,
		Svg = SVG,
		MP3 = 9,
		Mp3 = MP3,
		AudioEffect = MP3,
		AUDIO_MP3 = MP3,
		MP4 = 10,
		Video = MP4,
		VIDEO_MP4 = MP4,
		PDF = 11,
		Pdf = PDF,
		TEXT_PDF = PDF,
		APPLICATION_DOC = 12,
		StyleSheet = 13,
		Css = StyleSheet,
		JavaScript = 14,
		Js = JavaScript,
		WOFF = 15,
		WOFF2 = 16,
		EOT = 17,
		TTF = 18,
		GLB = 19,
		MoreInfo = 20,
		SearchFielding = 21,
		SearchField = 22,
		SearchForm = 23,
		RENDERED_ABOUT = 24,
		RENDERED_OSL = 25
	}
}
