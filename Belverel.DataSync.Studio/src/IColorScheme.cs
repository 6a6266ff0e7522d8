/*
 * Supplies thirteen colors through parameterless methods, covering surfaces, text, borders,
 * interaction states, grid, links and status.
 */
using System.Drawing;

internal interface IColorScheme
{
    #region Instance Properties

    Color Background();

    Color Foreground();

    Color Border();

    Color Selection();

    Color Hover();

    Color Pressed();

    Color Disabled();

    Color Header();

    Color Grid();

    Color Link();

    Color Error();

    Color Warning();

    Color Accent();
    #endregion
}
