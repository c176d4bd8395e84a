/*
 * Eleven named view positions, from Contents through Migration.
 */
namespace RALROZA.AndroidReader.Activities;

public enum ViewPosition
{
    Contents,
    Reader,
    SearchResults,
    Annotations,
    Actions,
    Library,
    Options,
    Search,
    Login,
    Media,
    Migration
}
