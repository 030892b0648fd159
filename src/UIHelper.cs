/*
 * Declares the Dock sides that MessageTextBlock maps to visual states, plus a four-field unsigned
 * 32-bit struct.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Effects;
using System.IO.IsolatedStorage;
using ZALDATIA;

namespace ZALDATIA
{
    public enum Dock
    {
        Left,
        Top,
        Right,
        Bottom
    }

    internal struct ABCDStruct
    {
        public UInt32 A, B, C, D;
    }
}
