/*
 * Binds statically linked native functions (through "__Internal") that start a track by index,
 * stop playback and report duration, current time and whether it ended.
 */
using UnityEngine;
using System.Runtime.InteropServices;

public class JSMusic 
{

	[DllImport("__Internal")]
	public extern static void Start(int index);

	[DllImport("__Internal")]
	public extern static void Stop();

	[DllImport("__Internal")]
	public extern static float GetDuration();

	[DllImport("__Internal")]
	public extern static float GetCurrentTime();

	[DllImport("__Internal")]
	public extern static bool IsEnded();
}
