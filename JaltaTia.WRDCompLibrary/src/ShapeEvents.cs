/*
 * Declares two void delegate types: one parameterless, one taking a shape number.
 */
using JaltaTia.CommonLibrary;

namespace JaltaTia.WRDCompLibrary
{
    #region Event Delegates

    public delegate void ShapeEventDelegate();
    public delegate void ShapeIntEventDelegate(int shapeNumber);

    #endregion
}
