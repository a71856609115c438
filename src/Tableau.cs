/*
 * Holds a picross grid of booleans stored as rows and indexed [y][x]. The grid is sized by
 * SetTableauSize or built from a readable texture, where dark pixels become filled cells.
 * GetIndices turns a row or column into its run-length clue string.
 */
using System.Collections.Generic;
using UnityEngine;

public class TableauLineClass
{
	public List<bool> lineTab = new List<bool>();

	/// <summary>
	/// Every cell of a new row starts unfilled.
	/// </summary>
	public TableauLineClass(int longueur)
	{
		lineTab = new List<bool>();
		for (int i = 0; i < longueur; i++)
		{
			lineTab.Add(false);
		}
	}
}

public class TableauClass
{
	private List<TableauLineClass> tableau = new List<TableauLineClass>();

	public void SetTableauSize(int width, int height)
	{
		ResetTableau();
		for (int i = 0; i < height; i++)
		{
			tableau.Add(new TableauLineClass(width));
		}
	}

	public void ResetTableau()
	{
		tableau.Clear();
	}

	public bool GetCase(int x, int y)
	{
		return tableau[y].lineTab[x];
	}

	public void SetCase(int x, int y, bool value)
	{
		tableau[y].lineTab[x] = value;
	}

	public Vector2Int GetDimensions()
	{
		if (tableau.Count > 0)
		{
			// Width is read from the first row; an empty grid yields (0,0).
			return new Vector2Int(tableau[0].lineTab.Count, tableau.Count);
		}
		return Vector2Int.zero;
	}

	public void PrintConsole()
	{
		string text = "PRINT TABLEAU :";
		for (int i = 0; i < tableau.Count; i++)
		{
			text += "\n";
			string line = "";
			for (int j = 0; j < tableau[i].lineTab.Count; j++)
			{
				line = line + (tableau[i].lineTab[j] ? 1 : 0);
			}
			text += line;
		}
		Debug.Log(text);
	}

	public string ContentString()
	{
		// Rows are joined with no separator, so splitting the result back needs the width.
		string text = "";
		for (int i = 0; i < tableau.Count; i++)
		{
			string line = "";
			for (int j = 0; j < tableau[i].lineTab.Count; j++)
			{
				line = line + (tableau[i].lineTab[j] ? 1 : 0);
			}
			text += line;
		}
		return text;
	}

	public void ConvertImageToPicross(Texture2D img)
	{
		if (!img.isReadable)
		{
			Debug.Log("ERREUR : L'image en parametre de ConvertImageToPicross() n'est pas autorise a etre lue !");
			return;
		}
		SetTableauSize(img.width, img.height);
		Color[] pixels = img.GetPixels();
		for (int i = 0; i < img.height; i++)
		{
			for (int j = 0; j < img.width; j++)
			{
				Color color = pixels[i * img.width + j];
				// A pixel is filled when its mean RGB is below half: (0.2,0.4,0.6) averages 0.4,
				// so it is filled.
				bool value = (color.r + color.g + color.b) / 3f < 0.5f;
				// GetPixels starts at the bottom row, so y is flipped to keep row 0 at the top of
				// the image.
				SetCase(j, img.height - 1 - i, value);
			}
		}
	}

	public string GetIndices(bool hIndice, int index, bool areIndicesInverted)
	{
		string indices = "";
		int runLength = 0;
		int lineLength = hIndice ? GetDimensions().x : GetDimensions().y;
		for (int i = 0; i < lineLength; i++)
		{
			bool isFilled = hIndice ? tableau[index].lineTab[i] : tableau[i].lineTab[index];
			if (areIndicesInverted ? !isFilled : isFilled)
			{
				runLength++;
				continue;
			}
			if (runLength != 0)
			{
				if (indices != "")
				{
					indices += " ";
				}
				indices += runLength;
			}
			runLength = 0;
		}
		// Closes a run that reaches the end of the line, which the loop never closes itself.
		if (runLength != 0)
		{
			if (indices != "")
			{
				indices += " ";
			}
			indices += runLength;
		}
		if (indices == "")
		{
			indices = "0";
		}
		return indices;
	}
}
