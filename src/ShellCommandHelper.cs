/*
 * Expands a command template by replacing percent-delimited tokens with parts of the current local
 * date and time, sequence and media details from an IShellCommandInfo, or environment variable
 * values. TemplateFiller moves strPtr left to right, copying literal text up to each percent sign,
 * then treats the span through the next percent sign as one token and looks it up. Unknown tokens
 * are kept as written.
 */
using ZenriVel.DotNetShared.OS.Interfaces;

namespace ZenriVel.DotNetShared;

public static class ShellCommandHelper
{
    public static string TemplateFiller( string cmd, IShellCommandInfo sequence )
    {
        // documented in the help files under "Program Config &amp; Tools"
        // Command Substitutions

        if( string.IsNullOrEmpty( cmd ) )
        {
            // A null or empty template gives an empty result rather than an exception.
            return string.Empty;
        }

        // The time is read once, so every date token in one template describes the same instant.
        DateTime now = DateTime.Now;

        int cmdLength = cmd.Length;
        string newStr = string.Empty;

        int strPtr = 0;
        while( strPtr < cmdLength )
        {
            int ptrPctSign = cmd.IndexOf( "%", strPtr, StringComparison.CurrentCulture );
            // A percent sign that is missing or is the last character ends the scan, and the rest
            // is copied unchanged, so "100%" stays "100%".
            if( ptrPctSign < 0 || ptrPctSign == ( cmdLength - 1 ) )
            {
                newStr += cmd[ strPtr.. ];
                strPtr = cmdLength;
            }
            else if( ptrPctSign != strPtr )
            {
                // Text before the percent sign is copied, and the next pass starts on the percent
                // sign itself.
                newStr += cmd[ strPtr..ptrPctSign ];
                strPtr = ptrPctSign;
            }
            else
            {
                int pctPos = cmd.IndexOf( "%", strPtr + 1, StringComparison.CurrentCulture );
                // With no closing percent sign the remainder is literal, so "a%b" comes out as
                // "a%b".
                if( pctPos < 0 )
                {
                    newStr += cmd[ strPtr.. ];
                    strPtr = cmdLength;
                }
                else
                {
                    // The token includes both percent signs, and a lone percent pairs with the
                    // next one. For "5% %DT_Y%" the token is "% %", which is copied as is, and the
                    // text "DT_Y%" then ends the scan as literal text, giving "5% DT_Y%".
                    string part = cmd[ ptrPctSign..( pctPos + 1 ) ];
                    switch( part )
                    {
                    case "%DT_Y%": //x4:yyyy
                        newStr += now.ToString( "yyyy" );
                        break;
                    case "%DT_m%": //m2:MM
                        newStr += now.ToString( "MM" );
                        break;
                    case "%DT_d%": //d2:dd
                        newStr += now.ToString( "dd" );
                        break;
                    // This token appends nothing, so it simply disappears from the output.
                    case "%DT_Z%": //Z:K                 
                        break;
                    case "%DT_B%": // long month name
                        newStr += now.ToString( "MMMM" );
                        break;
                    case "%DT_A%": // long day name
                        newStr += now.ToString( "dddd" );
                        break;
                    case "%DT_y%": // yy
                        newStr += now.ToString( "yy" );
                        break;
                    case "%DT_w%": // day of week
                        newStr += now.DayOfWeek.ToString();
                        break;
                    case "%DT_p%": // AM PM
                        newStr += now.ToString( "tt" );
                        break;
                    case "%DT_x%": //x
                        newStr += now.ToString( "d" );
                        break;
                    case "%DT_X%": //X
                        newStr += now.ToString( "T" );
                        break;
                    case "%DT_c%": //c
                        newStr += now.ToString( "F" );
                        break;
                    case "%DT_j%": // day of year
                        newStr += now.DayOfYear.ToString( "D3" );
                        break;
                    case "%DT_H%": //HH
                        newStr += now.ToString( "HH" );
                        break;
                    case "%DT_M%": //MM
                        newStr += now.ToString( "mm" );
                        break;
                    case "%DT_S%": //SS
                        newStr += now.ToString( "ss" );
                        break;
                    case "%DT_I%": //II
                        newStr += now.ToString( "hh" );
                        break;
                    case "%DT_a%": // short day name
                        newStr += now.ToString( "ddd" );
                        break;
                    case "%DT_b%": // short month name
                        newStr += now.ToString( "MMM" );
                        break;
                    // A doubled percent sign yields one literal percent sign.
                    case "%%": //%
                        newStr += "%";
                        break;
                    case "%MEDIA_ARTIST%":
                        newStr += sequence.MusicArtist ?? string.Empty;
                        break;
                    case "%MEDIA_FILENAME%":
                        // A null media filename is treated as empty, so the token becomes an empty
                        // string.
                        newStr += Path.GetFileName( sequence.MediaFilename ?? string.Empty );
                        break;

                    case "%MEDIA_FILENAME_NO_EXT%":
                        newStr += Path.GetFileNameWithoutExtension( sequence.MediaFilename ?? string.Empty );
                        break;

                    case "%SEQUENCE_AUTHOR%":
                        newStr += sequence.Author ?? string.Empty;
                        break;
                    case "%SEQUENCE_FILENAME%":
                        newStr += Path.GetFileName( sequence.Filepath ?? string.Empty );
                        break;
                    case "%SEQUENCE_FILENAME_FULL%":
                        newStr += sequence.Filepath ?? string.Empty;
                        break;
                    case "%SEQUENCE_FILENAME_NO_EXT%":
                        newStr += Path.GetFileNameWithoutExtension( sequence.Filepath ?? string.Empty );
                        break;
                    case "%MEDIA_FILENAME_FULL%":
                        newStr += sequence.MediaFilename ?? string.Empty;
                        break;
                    case "%SEQUENCE_MODIFIED_BY%":
                        newStr += sequence.ModifiedBy ?? string.Empty;
                        break;
                    case "%MEDIA_ALBUM%":
                        newStr += sequence.MusicAlbum ?? string.Empty;
                        break;
                    case "%MEDIA_TITLE%":
                        newStr += sequence.MusicTitle ?? string.Empty;
                        break;
                    case "%SEQUENCE_CREATED_AT%":
                        newStr += sequence.CreatedAt ?? string.Empty;
                        break;
                    default:
                        // The length test requires at least one character of variable name, so
                        // "%ENV_%" falls through and is copied verbatim.
                        if( part.StartsWith( "%ENV_" ) && part.Length > 6 )
                        {
                            // Strips the "%ENV_" prefix and the closing percent sign, so
                            // "%ENV_TEMP%" looks up "TEMP".
                            string envVarName = part[5..^1];
                            string? val = Environment.GetEnvironmentVariable( envVarName );
                            // An unset or empty variable removes the token without leaving any
                            // text.
                            if( !string.IsNullOrEmpty( val ) )
                            {
                                newStr += val;
                            }
                        }
                        else
                        {
                            newStr += part;
                        }

                        break;
                    }

                    // Moving past the closing percent sign stops it from being read again as the
                    // opening of another token.
                    strPtr += part.Length;
                }
            }
        }

        return newStr;
    }
}
