using System.Collections.Generic;
using UnityEngine;

namespace JojoCards
{
	/*
	 * Visual effect for enemies affected by Echoes ACT3
	 * Shows falling gravity lines with pixel squares
	 */
	public class GravityLinesVisual : MonoBehaviour
	{
		private List<LineRenderer> lines = new List<LineRenderer>();
		private int lineCount = 6;
		private float lineSpeed = 3f;
		private float lineLength = 1.2f;
		private float[] lineOffsets;

		private void Start()
		{
			lineOffsets = new float[lineCount];
			for (int i = 0; i < lineCount; i++)
			{
				GameObject lineObj = new GameObject("GravLine" + i);
				lineObj.transform.SetParent(transform);
				lineObj.transform.localPosition = Vector3.zero;

				LineRenderer lr = lineObj.AddComponent<LineRenderer>();
				lr.material = new Material(Shader.Find("Sprites/Default"));
				lr.sortingOrder = 200;
				lr.positionCount = 2;
				lr.startWidth = 0.06f;
				lr.endWidth = 0.02f;
				lr.useWorldSpace = true;

				lines.Add(lr);
				// Random start offsets keep the lines from falling in step.
				lineOffsets[i] = Random.Range(0f, lineLength * 2f);
			}
		}

		private void Update()
		{
			if (lines.Count == 0) return;

			float topY = 1.5f;
			float sideOffset = 0.6f;

			for (int i = 0; i < lines.Count; i++)
			{
				// move quickly downward like falling pixels
				lineOffsets[i] += lineSpeed * Time.deltaTime;
				
				// loop lines continuously
				if (lineOffsets[i] > lineLength * 2f)
				{
					lineOffsets[i] = 0;
				}

				// left side lines
				bool isLeft = i < lineCount / 2;
				int lineIndex = isLeft ? i : i - lineCount / 2;
				
				// horizontal positions on left or right side
				float horizontalPos = isLeft ? -sideOffset : sideOffset;
				
				// slight horizontal variation for visual interest
				horizontalPos += (lineIndex - (lineCount / 4f)) * 0.15f;

				// line moves downward
				float startY = topY - lineOffsets[i];
				float endY = startY - lineLength;

				// World-space lines, so positions are rebuilt from the target's position every
				// frame.
				Vector3 playerPos = transform.position;
				Vector3 start = playerPos + new Vector3(horizontalPos, startY, 0);
				Vector3 end = playerPos + new Vector3(horizontalPos, endY, 0);

				lines[i].SetPosition(0, start);
				lines[i].SetPosition(1, end);

				// alternating black and bright green by line index
				bool isGreen = i % 2 == 0;
				
				// fade out near the bottom of particle lifetime
				float alpha = 1f - (lineOffsets[i] / (lineLength * 2f));
				// Alpha is 0.7 at the top of a loop and falls to 0 just before it resets.
				alpha = Mathf.Clamp01(alpha) * 0.7f;

				if (isGreen)
				{
					// bright green pixel
					lines[i].startColor = new Color(0f, 1f, 0.3f, alpha);
					lines[i].endColor = new Color(0f, 1f, 0.3f, alpha * 0.3f);
				}
				else
				{
					// solid black pixel
					lines[i].startColor = new Color(0f, 0f, 0f, alpha);
					lines[i].endColor = new Color(0f, 0f, 0f, alpha * 0.3f);
				}
			}
		}

		private void OnDestroy()
		{
			foreach (var line in lines)
			{
				if (line != null && line.gameObject != null)
				{
					Destroy(line.material);
					Destroy(line.gameObject);
				}
			}
			lines.Clear();
		}
	}
}
