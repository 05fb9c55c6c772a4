/*
 * Classifies a file as one of three kinds: binary, text or image.
 */
namespace UI_Engine
{
    internal enum FileType { BINARY, TEXT, IMAGE }
}
