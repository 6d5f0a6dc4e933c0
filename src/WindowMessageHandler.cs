/*
 * Callback that may alter both a Forms Message and the handled flag.
 */
using System;
using System.Windows.Forms;

public delegate void WindowMessageHandler(ref Message message, ref Boolean handled);
