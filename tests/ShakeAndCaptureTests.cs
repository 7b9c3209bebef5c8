/*
 * Tests the camera shake and the capture on a new Scene for each test; since engine state is
 * static, test parallelization is turned off for the assembly.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using StbImageSharp;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class ShakeAndCaptureTests
{
	Scene scene = new Scene(null);

	[Fact]
	public void ShakeJittersWithinIntensityAfterTheDelayThenRestoresThePose()
	{
		Transform shaken = scene.main_camera.transform;
		Vector3 start = new Vector3(1, 2, 3);
		shaken.localPosition = start;
		Quaternion rotation = shaken.localRotation;
		List<Vector3> seen = new List<Vector3>();

		scene.shake.begin_shake();
		// Still inside the shake's 0.2 second delay, so the camera has not moved yet.
		Scene.run_until(() => false, 0.1);
		Assert.Equal(start, shaken.localPosition);
		Scene.run_until(() => { seen.Add(shaken.localPosition); return false; }, 1);

		Assert.Contains(seen, p => !p.Equals(start));
		// Every sampled offset stays within 0.05 of the start, plus a small allowance for float
		// error.
		Assert.All(seen, p => Assert.True(MathF.Sqrt((p.x - 1) * (p.x - 1) + (p.y - 2) * (p.y - 2) + (p.z - 3) * (p.z - 3)) <= 0.05f + 1e-5f));
		Assert.Equal(start, shaken.localPosition);
		Assert.Equal(rotation, shaken.localRotation);
	}

	[Fact]
	public void SnapshotSavesA680By390PngInTheColourOfTheLastCamera()
	{
		string path = Path.GetTempFileName();
		scene.capture.snapshot();
		scene.capture.save_to_file(path);

		ImageResult png = ImageResult.FromMemory(File.ReadAllBytes(path), ColorComponents.RedGreenBlue);
		Color c = scene.gui_camera.backgroundColor;
		// Rounded the same way as the encoder's channel function, so the byte comparison can be
		// exact.
		byte[] rgb = new[] { c.r, c.g, c.b }.Select(v => (byte)Math.Round(v * 255)).ToArray();
		Assert.Equal((680, 390), (png.Width, png.Height));
		Assert.True(png.Data.Chunk(3).All(pixel => pixel.SequenceEqual(rgb)));
	}

	[Fact]
	public void AwakeAndSnapshotSetTheCullingMasksFromTheProjectLayers()
	{
		// The main and capture cameras get their masks on Awake, while the GUI camera's is checked
		// only after snapshot runs.
		Assert.Equal(~(1 << 9), scene.main_camera.cullingMask);
		Assert.Equal(~(1 << 8 | 1 << 9), scene.capture_camera.cullingMask);
		scene.capture.snapshot();
		Assert.Equal(1 << 5, scene.gui_camera.cullingMask);
	}
}
