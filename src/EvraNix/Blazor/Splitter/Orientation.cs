/*
 * Selects whether splitter panels sit side by side or stack vertically.
 */
namespace EvraNix.Blazor.Splitter;

public enum Orientation
{
    Horizontal,
    Vertical
}
