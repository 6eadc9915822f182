namespace Brivirel.Services
{
   /// <summary>
   /// A block whose header keyword introduces an indented body.
   /// </summary>
   /// <param name="HeaderLineNumber">Line number of the header keyword.</param>
   /// <param name="LastLineNumber">Line number of the last line of the body.</param>
   /// <param name="HeaderEndOffset">Offset one past the header's first word (just after the keyword).</param>
   /// <param name="EndOffset">Offset one past the last character of the body.</param>
   /// <param name="GuideColumn">Horizontal position (in spaces) just right of the header's own indentation.</param>
   /// <param name="LastLineColumn">Horizontal position (in spaces) of the last body line's indentation.</param>
   public readonly record struct PelreniaBlock(
       int HeaderLineNumber,
       int LastLineNumber,
       int HeaderEndOffset,
       int EndOffset,
       int GuideColumn,
       int LastLineColumn);
}
