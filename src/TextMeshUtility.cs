/*
 * Builds quad geometry for bitmapped text from a mesh description, a font and a string, writing
 * into buffers that the caller supplies. Callers fill the single static context with SetupContext,
 * size their buffers with GetBufferSizes, then pass that context to SetTextMeshGeom and
 * SetTextMeshIndices. SetTextMeshGeom first measures the whole text to fix the vertical anchor. It
 * then lays out glyphs line by line, shifting each finished line sideways once its width is known.
 * Inline commands that start with '^' change static colour and gradient state for the glyphs that
 * follow, and that state is reset at the start of every SetTextMeshGeom call.
 */
using UnityEngine;

/// <summary>
/// Utility class to build meshes for bitmapped fonts.
/// </summary>
public static class TextMeshUtility {
	
	/// <summary>
	/// Fills the shared <see cref="TextMeshContext"/> with the mesh data, font and text and returns it.
	/// </summary>
	/// <param name="text">
	/// A <see cref="System.String"/>
	/// </param>
	public static TextMeshContext SetupContext(tk2dTextMeshData meshData, tk2dFontData fontData, string text) {
		// Every call returns the same static instance, so a later call overwrites the fields seen
		// by anyone still holding an earlier result.
		sharedContext.MeshData = meshData;
		sharedContext.FontData = fontData;
		sharedContext.Text = text;
		return sharedContext;
	}
	/// <summary>
	/// Calculates the extents of a bitmapped string. It will handle multiline strings.
	/// Extents are calculated based on the font characters and not the text mesh data.
	/// </summary>
	/// <param name="str">
	/// A <see cref="System.String"/>
	/// </param>
	/// <returns>
	/// A <see cref="Vector2"/>
	/// </returns>
	public static Vector2 GetMeshDimensionsForString(string str, TextMeshContext context) {
		// Width is the widest line. Height is negative: one scaled line height is subtracted per
		// newline plus one for the last line, so with scale.y 1, LineHeight 10 and lineSpacing 2,
		// "a\nb" gives -24.
		tk2dTextMeshData data = context.MeshData;
		tk2dFontData fontInst = context.FontData;

		float maxWidth = 0.0f;
		float width = 0.0f;
		float lineHeight = 0.0f;
		bool skipNextChar = false;  // denotes whether next char will be skipped (for inline styling)
		// i counts only measured glyphs and caps them at maxChars; newlines and style commands do
		// not count toward it.
		for (int i = 0, p = 0; p < str.Length && i < data.maxChars; ++p) {
			if (skipNextChar) {
				skipNextChar = false;
				continue;
			}

			int c = str[p];
			if (c == '\n') {
				maxWidth = Mathf.Max(width, maxWidth);
				width = 0.0f;
				lineHeight -= (fontInst.LineHeight + data.lineSpacing) * data.scale.y;
				continue;
			}

			// For "^^" the first '^' sets skipNextChar and falls through to be measured as a
			// glyph, so the pair is measured as one '^'.
			if ((data.inlineStyling) &&
			    (c == '^') &&
			    (p + 1 < str.Length)) {
				if (str[p + 1] == '^') {
					skipNextChar = true;
				} else {
					// The skip lengths count the command letter plus its hex digits, and the
					// loop's ++p steps past the last one: "^c1234" moves p from the '^' by 5 and
					// then 1, consuming six characters. Any other letter leaves cmdLength at 0, so
					// that letter is measured as a glyph.
					int cmdLength = 0;
					switch (str[p + 1]) {
						case 'c': cmdLength = 5; break;
						case 'C': cmdLength = 9; break;
						case 'g': cmdLength = 9; break;
						case 'G': cmdLength = 17; break;
					}
					p += cmdLength;
					continue;
				}
			}
			
			tk2dFontChar chr;
			// Characters the font lacks fall back to the glyph at entry 0.
			if (fontInst.UseCharDictionary) {
				if (fontInst.CharDictionary.ContainsKey(c) == false) c = 0;
				chr = fontInst.CharDictionary[c];
			}
			else {
				if (c >= fontInst.Chars.Length) c = 0;
				chr = fontInst.Chars[c];
			}

			width += (chr.advance + data.spacing) * data.scale.x;
			// Kerning compares the raw string characters, not the remapped c, and applies only the
			// first matching pair.
			if (data.kerning) {
				if (p < str.Length - 1) {
					foreach(tk2dFontKerning k in fontInst.kerning) {
						if (k.FirstChar == str[p] && k.SecondChar == str[p+1]) {
							width += k.amount * data.scale.x;
							break;
						}
					}
				}
			}
			++i;
		}
		maxWidth = Mathf.Max(width, maxWidth);
		// Closes the final line, so even an empty string reports one line of height.
		lineHeight -= (fontInst.LineHeight + data.lineSpacing) * data.scale.y;

		return new Vector2(maxWidth, lineHeight);
	}

	/// <summary>
	/// Computes the vertical offset, this is used to align the text.
	/// </summary>
	/// <param name="textHeight">
	/// A <see cref="System.Single"/>
	/// </param>
	/// <returns>
	/// A <see cref="System.Single"/>
	/// </returns>
	public static float GetYAnchorForHeight(float textHeight, TextMeshContext context) {
		tk2dTextMeshData data = context.MeshData;
		tk2dFontData fontInst = context.FontData;

		// Dividing the anchor value by 3 gives its row (0 upper, 1 middle, 2 lower), so the values
		// form a row-major 3x3 grid: 5 is row 1, the middle row.
		int anchor = (int)data.anchor / 3;
		float lineHeight = (fontInst.LineHeight + data.lineSpacing) * data.scale.y;
		switch (anchor) {
		case 0: // upper
			return -lineHeight;
		case 2: // lower
			// textHeight arrives negative from GetMeshDimensionsForString, so negating it raises
			// the text by its full height.
			return -textHeight - lineHeight;
		case 1: // middle
			float start = -textHeight / 2 - lineHeight;
			// When SpriteIndex is at least 2, the middle position is floored to a multiple of the
			// scaled DefaultOffset.y: start -7.3 with lh 2 gives floor(-3.65) * 2 = -8.
			if (fontInst.SpriteIndex >= 2) {
				float lh = fontInst.DefaultOffset.y * data.scale.y;
				return Mathf.Floor(start / lh) * lh;
			}
			else {
				return start;
			}
		default: // upper
			return -lineHeight;
		}
	}

	/// <summary>
	/// Computes the starting position relative to the <see cref="tk2dTextMesh"/> transform for the text to be aligned.
	/// </summary>
	/// <param name="lineWidth">
	/// A <see cref="System.Single"/>
	/// </param>
	/// <returns>
	/// A <see cref="System.Single"/>
	/// </returns>
	public static float GetXAnchorForWidth(float lineWidth, TextMeshContext context) {
		tk2dTextMeshData data = context.MeshData;
		tk2dFontData fontInst = context.FontData;

		// The remainder by 3 gives the column (0 left, 1 middle, 2 right): anchor 5 is column 2,
		// right-aligned.
		int anchor = (int)data.anchor % 3;
		switch (anchor) {
		case 0: // left
			return 0.0f;
		case 2: // right
			return -lineWidth;
		case 1: // middle
			float start = -lineWidth / 2;
			if (fontInst.SpriteIndex >= 2) {
				float lh = fontInst.DefaultOffset.x * data.scale.x;
				return Mathf.Floor(start / lh) * lh;
			}
			else {
				return start;
			}
		default: // left
			return 0.0f;
		}
	}

	/// <summary>
	/// Shifts x for the glyph slots from targetStart up to but not including targetEnd, four
	/// vertices per slot, measured from offset in the buffer.
	/// </summary>
	static void PostAlignTextData(Vector3[] verts, int offset, int targetStart, int targetEnd, float offsetX) {
		for (int id = targetStart * 4; id < targetEnd * 4; ++id) {
			Vector3 vv = verts[offset + id];
			vv.x += offsetX;
			verts[offset + id] = vv;
		}
	}

	/// <summary>
	/// Reads two ASCII hex digits (48-57 '0'-'9', 97-102 'a'-'f', 65-70 'A'-'F') as one byte, for
	/// example 'f','0' gives 15*16 + 0 = 240. Any other character returns -1.
	/// </summary>
	static int GetFullHexColorComponent( int c1, int c2) {
		int ret = 0;
		if (c1 >= 48 && c1 <= 57) {
			ret += (c1 - 48) * 16;
		} else if (c1 >= 97 && c1 <= 102) {
			ret += (10 + c1 - 97) * 16;
		} else if (c1 >= 65 && c1 <= 70) {
			ret += (10 + c1 - 65) * 16;
		} else {
			return -1;
		}

		if (c2 >= 48 && c2 <= 57) {
			ret += c2 - 48;
		} else if (c2 >= 97 && c2 <= 102) {
			ret += 10 + c2 - 97;
		} else if (c2 >= 65 && c2 <= 70) {
			ret += 10 + c2 - 65;
		} else {
			return -1;
		}

		return ret;
	}
 
	/// <summary>
	/// One hex digit is multiplied by 17 so it spans the full byte range: 'f' gives 255 and '8'
	/// gives 136.
	/// </summary>
	static int GetCompactHexColorComponent( int fadeColor ) {
		if (fadeColor >= 48 && fadeColor <= 57) {
			return (fadeColor - 48) * 17;
		} else if (fadeColor >= 97 && fadeColor <= 102) {
			return (10 + fadeColor - 97) * 17;
		} else if (fadeColor >= 65 && fadeColor <= 70) {
			return (10 + fadeColor - 65) * 17;
		}

		return -1;
	}

	/// <summary>
	/// Shared style state changed by inline commands and read while writing colours and uv2, so one
	/// command affects every later glyph in the string.
	/// </summary>
	static Color32 meshTopColor = new Color32(255, 255, 255, 255);
	static Color32 meshBottomColor = new Color32(255, 255, 255, 255);
	static float meshGradientTexU = 0.0f;
	static int curGradientCount = 1;
	static Color32 errorColor = new Color32(255, 0, 255, 255);

	/// <summary>
	/// Parses from the start of str. On a string that is too short or has a bad digit it returns 1
	/// and leaves color unchanged.
	/// </summary>
	static int GetStyleHexColor( string str, bool fullHex, ref Color32 color ) {
		// returns 1 if encounters error
		int r, g, b, a;
		if( fullHex ) {
			if( str.Length < 8 ) { return 1; }
			r = GetFullHexColorComponent( str[0], str[1] );
			g = GetFullHexColorComponent( str[2], str[3] );
			b = GetFullHexColorComponent( str[4], str[5] );
			a = GetFullHexColorComponent( str[6], str[7] );
		} else {
			if( str.Length < 4 ) { return 1; }
			r = GetCompactHexColorComponent( str[0] );
			g = GetCompactHexColorComponent( str[1] );
			b = GetCompactHexColorComponent( str[2] );
			a = GetCompactHexColorComponent( str[3] );
		}

		if( r == -1 || g == -1 || b == -1 || a == -1 ) { return 1; }
		color = new Color32( (byte)r, (byte)g, (byte)b, (byte)a );
		return 0;
	}

	static int SetColorsFromStyleCommand(string args, bool twoColors, bool fullHex) {
		// The argument width is fixed by the command type: "^g" expects 2 * 4 = 8 characters, for
		// example "ffff" for white on top and "f00f" for opaque red below.
		int argLength = (twoColors ? 2 : 1) * (fullHex ? 8 : 4);

		bool error = false;
		if (args.Length >= argLength) {
			if (GetStyleHexColor(args, fullHex, ref meshTopColor) != 0)
				error = true;
			if (twoColors) {
				if (GetStyleHexColor(args.Substring(fullHex ? 8 : 4), fullHex, ref meshBottomColor) != 0)
					error = true;
			} else {
				meshBottomColor = meshTopColor;
			}
		} else {
			error = true;
		}

		// Set to fail colour if failed
		if (error)
			meshTopColor = meshBottomColor = errorColor;


		// The full expected length is returned even on error, so the caller skips the same span
		// whether or not the colours parsed.
		return argLength;
	}

	static void SetGradientTexUFromStyleCommand(int arg) {
		// The digit character is turned into an index and divided by the gradient count: '2' with
		// a count of 4 gives 0.5.
		meshGradientTexU = (float)(arg - 48) / (curGradientCount > 0 ? curGradientCount : 1);
	}

	/// <summary>
	/// Returns how many characters after '^' the command consumes. It returns 0 for unknown or
	/// empty commands, so the next character is then drawn normally.
	/// </summary>
	static int HandleStyleCommand(string cmd) {
		if (cmd.Length == 0) { return 0; }

		int c = cmd[0];
		string args = cmd.Substring(1);
		int cmdLength = 0;

		switch (c) {
			case 'c':
				cmdLength = 1 + SetColorsFromStyleCommand(args, false, false); 
				break;
			case 'C':
				cmdLength = 1 + SetColorsFromStyleCommand(args, false, true); 
				break;
			case 'g':
				cmdLength = 1 + SetColorsFromStyleCommand(args, true, false); 
				break;
			case 'G':
				cmdLength = 1 + SetColorsFromStyleCommand(args, true, true); 
				break;
			default:
				break;
		}
		// Digit commands select a gradient row and consume one character; digits and the letter
		// cases never overlap.
		if (c >= '0' && c <= '9' ) {
			SetGradientTexUFromStyleCommand(c);
			cmdLength = 1;
		}
		return cmdLength;
	}

	/// <summary>
	/// Calculates the vertex and index buffer sizes needed for a <see cref="tk2dTextMeshData"/>
	/// </summary>
	/// <param name="context">
	/// A <see cref="TextMeshContext"/>
	/// </param>
	public static void GetBufferSizes(out int numVertices, out int numIndices, TextMeshContext context) {
 		tk2dTextMeshData data = context.MeshData;

		// Buffers are sized for maxChars and not for the actual text, and SetTextMeshGeom fills
		// every slot.
		numVertices = data.maxChars * 4;
		numIndices = data.maxChars * 6;
	}

	/// <summary>
	/// Populates a vertex buffer with vertices calculated from the <see cref="tk2dTextMeshData"/>
	/// </summary>
	/// <param name="verts">
	/// A <see cref="Vector3[]"/>
	/// </param>
	/// <param name="uv">
	/// A <see cref="Vector2[]"/>
	/// </param>
	/// <param name="uv2">
	/// A <see cref="Vector2[]"/>
	/// </param>
	/// <param name="colors">
	/// A <see cref="Color32[]"/>
	/// </param>
	/// <param name="offset">
	/// A <see cref="System.Int32"/>
	/// </param>
	/// <returns>
	/// A <see cref="System.Int32"/>
	/// </returns>
    public static int SetTextMeshGeom(Vector3[] verts, Vector2[] uv, Vector2[] uv2, Color32[] colors, int offset, TextMeshContext context) {
		tk2dTextMeshData data = context.MeshData;
		tk2dFontData fontInst = context.FontData;

		string formattedText = context.Text;

        meshTopColor = new Color32(255, 255, 255, 255);
        meshBottomColor = new Color32(255, 255, 255, 255);
		// The starting gradient offset divides textureGradient by FormatVersion, which also
		// becomes curGradientCount, with 1 used when it is not positive.
		meshGradientTexU = (float)(data.textureGradient) / (fontInst.FormatVersion > 0 ? fontInst.FormatVersion : 1);
        curGradientCount = fontInst.FormatVersion;

        // The text is measured once up front so every line shares the same vertical anchor.
        float anchorY = GetYAnchorForHeight(GetMeshDimensionsForString(context.Text, context).y, context);
        float _x = 0, _y = 0;

        int index = 0;
        int startIndex = 0;
        for (int p = 0; p < formattedText.Length && index < data.maxChars; ++p)
        {
            int c = formattedText[p];
            bool fl = c == '^';

            tk2dFontChar finalCharDesc;
            if (fontInst.UseCharDictionary)
            {
                if (fontInst.CharDictionary.ContainsKey(c) == false) c = 0;
                finalCharDesc = fontInst.CharDictionary[c];
            }
            else
            {
                if (c >= fontInst.Chars.Length) c = 0;
                finalCharDesc = fontInst.Chars[c];
            }

            if (fl == true) c = '^';

			// The text's own character, as the measuring pass tests it: a font without a newline
			// glyph has remapped c to 0.
			if (formattedText[p] == '\n') {
				float lineWidth = _x;
				int end = index;

				// A line with no glyphs, such as two newlines in a row, has nothing to shift.
				if (index != startIndex) {
					float xOffset = GetXAnchorForWidth(lineWidth, context);
					PostAlignTextData(verts, offset, startIndex, end, xOffset);
				}

                startIndex = index;
                _x = 0;
                _y -= (fontInst.LineHeight + data.lineSpacing) * data.scale.y;
            }
            else
            {
                if (data.inlineStyling)
                {
                    if (c == '^')
                    {
                        // For "^^" the second '^' is skipped and the first is drawn with the '^'
                        // glyph already looked up.
                        if (p + 1 < formattedText.Length && formattedText[p + 1] == '^')
                        {
                            // Skip one character
                            p++;
                        }
                        else
                        {
                            // The rest of the string after '^' is passed in, and p jumps by the
                            // consumed count before the loop's ++p moves past it.
                            int xofs = HandleStyleCommand(formattedText.Substring(p + 1));

                            p += xofs;
                            continue; // can't draw this character
                        }
                    }
                }

                // Vertex order is min/min, max-x/min-y, min-x/max-y, max/max. y adds the shared
                // anchor to the current line's downward offset.
                verts[offset + index * 4] = new Vector3(_x + finalCharDesc.PositionMin.x * data.scale.x, anchorY + _y + finalCharDesc.PositionMin.y * data.scale.y, 0);
                verts[offset + index * 4 + 1] = new Vector3(_x + finalCharDesc.PositionMax.x * data.scale.x, anchorY + _y + finalCharDesc.PositionMin.y * data.scale.y, 0);
                verts[offset + index * 4 + 2] = new Vector3(_x + finalCharDesc.PositionMin.x * data.scale.x, anchorY + _y + finalCharDesc.PositionMax.y * data.scale.y, 0);
                verts[offset + index * 4 + 3] = new Vector3(_x + finalCharDesc.PositionMax.x * data.scale.x, anchorY + _y + finalCharDesc.PositionMax.y * data.scale.y, 0);

                // Flipped glyphs swap the UVs of vertices 0 and 3 while 1 and 2 keep theirs, so
                // the glyph is sampled with its texture axes exchanged.
                if (finalCharDesc.flipped)
                {
                    uv[offset + index * 4] = new Vector2(finalCharDesc.UvMax.x, finalCharDesc.UvMax.y);
                    uv[offset + index * 4 + 1] = new Vector2(finalCharDesc.UvMax.x, finalCharDesc.UvMin.y);
                    uv[offset + index * 4 + 2] = new Vector2(finalCharDesc.UvMin.x, finalCharDesc.UvMax.y);
                    uv[offset + index * 4 + 3] = new Vector2(finalCharDesc.UvMin.x, finalCharDesc.UvMin.y);
                }
                else
                {
                    uv[offset + index * 4] = new Vector2(finalCharDesc.UvMin.x, finalCharDesc.UvMin.y);
                    uv[offset + index * 4 + 1] = new Vector2(finalCharDesc.UvMax.x, finalCharDesc.UvMin.y);
                    uv[offset + index * 4 + 2] = new Vector2(finalCharDesc.UvMin.x, finalCharDesc.UvMax.y);
                    uv[offset + index * 4 + 3] = new Vector2(finalCharDesc.UvMax.x, finalCharDesc.UvMax.y);
                }

                // uv2 is only written when PixelPerfect is set. It holds the glyph's gradient UVs
                // shifted sideways by the current gradient offset.
                if (fontInst.PixelPerfect)
                {
                    uv2[offset + index * 4] = finalCharDesc.gradientUv[0] + new Vector2(meshGradientTexU, 0);
                    uv2[offset + index * 4 + 1] = finalCharDesc.gradientUv[1] + new Vector2(meshGradientTexU, 0);
                    uv2[offset + index * 4 + 2] = finalCharDesc.gradientUv[2] + new Vector2(meshGradientTexU, 0);
                    uv2[offset + index * 4 + 3] = finalCharDesc.gradientUv[3] + new Vector2(meshGradientTexU, 0);
                }

                // In this mode each quad gets a colour mask picked by the glyph's channel, which
                // must be 0-3 to index channelSelectColors. Otherwise the top pair of vertices
                // gets the top colour and the bottom pair the bottom colour.
                if (fontInst.EnableKerningTable)
                {
                    Color32 channelColor = channelSelectColors[finalCharDesc.channel];
                    colors[offset + index * 4 + 0] = channelColor;
                    colors[offset + index * 4 + 1] = channelColor;
                    colors[offset + index * 4 + 2] = channelColor;
                    colors[offset + index * 4 + 3] = channelColor;
                }
                else
                {
                    colors[offset + index * 4 + 0] = meshTopColor;
                    colors[offset + index * 4 + 1] = meshTopColor;
                    colors[offset + index * 4 + 2] = meshBottomColor;
                    colors[offset + index * 4 + 3] = meshBottomColor;
                }

                // The pen advance includes spacing, and the kerning lookup uses the original
                // characters at p and p+1.
                _x += (finalCharDesc.advance + data.spacing) * data.scale.x;
                if (data.kerning) {
                	if (p < formattedText.Length - 1) {
						foreach (tk2dFontKerning ker in fontInst.kerning) {
							if (ker.FirstChar == formattedText[p] && ker.SecondChar == formattedText[p + 1]) {
								_x += ker.amount * data.scale.x;
								break;
							}
						}
                	}
                }
        		++index;
            }
        }
        
		// Aligns the last line, which has no closing newline to trigger it.
		if (startIndex != index)
		{
			float lineWidth = _x;
			int end = index;

			float xOffset = GetXAnchorForWidth(lineWidth, context);
			PostAlignTextData(verts, offset, startIndex, end, xOffset);
		}

        // Terminate rest of buffer
		for (int i = index; i < data.maxChars; ++i) {
			verts[offset + i * 4 + 0] =
			verts[offset + i * 4 + 1] =
			verts[offset + i * 4 + 2] =
			verts[offset + i * 4 + 3] = Vector3.zero;
			
			uv[offset + i * 4 + 0] = 
			uv[offset + i * 4 + 1] = 
			uv[offset + i * 4 + 2] = 
			uv[offset + i * 4 + 3] = Vector2.zero;
			
			if (fontInst.PixelPerfect) {
				uv2[offset + i * 4 + 0] =
				uv2[offset + i * 4 + 1] =
				uv2[offset + i * 4 + 2] =
				uv2[offset + i * 4 + 3] = Vector2.zero;
			}
			
			if (fontInst.EnableKerningTable == false) {
				colors[offset + i * 4 + 0] = 
				colors[offset + i * 4 + 1] = 
				meshTopColor;
				
				colors[offset + i * 4 + 2] = 
				colors[offset + i * 4 + 3] = 
				meshBottomColor;
			}
			else {
				colors[offset + i * 4 + 0] = 
				colors[offset + i * 4 + 1] = 
				colors[offset + i * 4 + 2] = 
				colors[offset + i * 4 + 3] = (Color32)Color.clear;
			}
		}
		
        // Returns the number of glyph quads drawn, which is at most maxChars.
        return index;
    }

	/// <summary>
	/// Writes two triangles per slot for all maxChars slots, offset by the base vertex vStart. For
	/// slot 1 with vStart 0 the indices are 4, 5, 7, 6, 4, 7.
	/// </summary>
	public static void SetTextMeshIndices(int[] indices, int offset, int vStart, TextMeshContext context, int target) {
		tk2dTextMeshData data = context.MeshData;

		for (int i = 0; i < data.maxChars; ++i) {
			indices[offset + i * 6 + 0] = vStart + i * 4;
			indices[offset + i * 6 + 1] = vStart + i * 4 + 1;
			indices[offset + i * 6 + 2] = vStart + i * 4 + 3;
			indices[offset + i * 6 + 3] = vStart + i * 4 + 2;
			indices[offset + i * 6 + 4] = vStart + i * 4;
			indices[offset + i * 6 + 5] = vStart + i * 4 + 3;
		}
	}

	static TextMeshContext sharedContext = new TextMeshContext();
    /// <summary>
    /// Channel masks for channel indices 0 to 3: blue, green, red, then alpha.
    /// </summary>
    static readonly Color32[] channelSelectColors = new Color32[]
    {
        new Color32(0, 0, 255, 0),
        new Color32(0, 255, 0, 0),
        new Color32(255, 0, 0, 0),
        new Color32(0, 0, 0, 255),
    };
	
	/// <summary>
	/// Holds the inputs shared by the public methods. Text starts empty, so an unset context lays
	/// out nothing.
	/// </summary>
	public class TextMeshContext {
		internal tk2dTextMeshData MeshData;
		internal tk2dFontData FontData;
		
		internal string Text = "";
	}
}
