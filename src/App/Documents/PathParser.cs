/*
 * Splits a shape path string into tokens, one per ParsePath call, keeping a cursor (position) plus
 * the last token, operation and number as state that the accessors read back. NextChar moves
 * forward past whitespace and yields '\0' at the end. PreviousChar looks back to the nearest
 * non-whitespace character. ReadInteger and ReadFormulaReference consume multi-character numbers
 * and '@' references, leaving the cursor on their last character. A comma's meaning depends on the
 * token returned before it, so calls must go in order from the start; ResetPosition rewinds the
 * cursor for a new pass.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using DocumentBorders2;

namespace App.Documents
{
   /// <summary>
   /// Tokenizes a legacy shape path one token per ParsePath call; callers read Token, then
   /// Operation or Number for the current token.
   /// </summary>
   internal sealed class PathParser
   {
      #region Members
      /// <summary>
      /// Never null after construction, because a null argument is replaced by a new
      /// FormulaEvaluator(null, null); it is used only to turn '@' references into numbers.
      /// </summary>
      private FormulaEvaluator formulaEvaluator;
      private PathParser.PathOperation operation;
      private double number;
      /// <summary>
      /// Holds the last token returned. It reads as Error, the enum's first member, until ParsePath
      /// runs, and ParsePath reads it back to decide what a comma means.
      /// </summary>
      private PathParser.PathToken token;

      //-----------------------------------------------------------------------------------------------------------

      public enum PathOperation
      {
         /// <summary>
         /// ParsePath sets only MoveTo, LineTo, Close, End and RlineTo, from the letters M, L, X, E
         /// and R in either case.
         /// </summary>
         MoveTo,
         LineTo,
         CurveTo,
         Close,
         End,
         RemoveTo,
         RlineTo,
         RcurveTo,
         NoFill,
         NoStroke,
         AngleEllipseTo,
         AngleEllipse,
         ArcTo,
         Arc,
         ClockWiseArcTo,
         ClockWiseArc
      }

      //-----------------------------------------------------------------------------------------------------------

      public enum PathToken
      {
         Error,              //  Something wrong with input
         Command,            //  Current content is an command, call Operation to see the command
         UnknownCommand,     //  Input contains an unknown command
         Number,             //  Current content is an number
         EndOfPath           //  End of path reached
      }
      #endregion

      #region Input
      private string path = string.Empty;
      #endregion

      #region Construction
      /// <summary>
      /// Index of the character last consumed; -1 means nothing has been read yet, so the first
      /// NextChar call moves to index 0.
      /// </summary>
      private int position = -1;

      //-----------------------------------------------------------------------------------------------------------

      public PathParser(string path, FormulaEvaluator formulaEvaluator)
      {
         this.path = path;
         this.formulaEvaluator = formulaEvaluator ?? new FormulaEvaluator(null, null);
      }
      #endregion

      #region Properties

      public PathParser.PathOperation Operation()
      {
         return operation;
      }

      private void SetOperation(PathParser.PathOperation value)
      {
         operation = value;
      }

      /// <summary>
      /// Values come from int parsing or an int-cast formula result, so this double only ever holds
      /// whole numbers.
      /// </summary>
      public double Number()
      {
         return number;
      }

      private void SetNumber(double value)
      {
         number = value;
      }

      public PathParser.PathToken Token()
      {
         return token;
      }

      private void SetToken(PathParser.PathToken value)
      {
         token = value;
      }
      #endregion

      #region Methods

      /// <summary>
      /// Rewinds only the cursor: Token, Operation and Number keep their last values, so a comma
      /// right after the rewind is judged against the old token.
      /// </summary>
      public void ResetPosition()
      {
         position = -1;
      }

      [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification = "Impossible to reduce the complexity, this code is easy to understand.")]
      public PathParser.PathToken ParsePath()
      {
         for (var current = NextChar(); current != null; current = NextChar())
         {
            //  end of path?
            if (current == '\0')
            {
               SetToken(PathParser.PathToken.EndOfPath);
               return Token();
            }

            //  separator
            if (current == ',')
            {
               // A comma straight after a command stands for an omitted first value; for "M,5" the
               // calls yield Command MoveTo, Number 0, Number 5.
               if (Token() == PathParser.PathToken.Command)
               {
                  SetToken(PathParser.PathToken.Number);
                  SetNumber(0);
                  return Token();
               }

               //  two separators in a row stand for an omitted value
               if (PreviousChar() == ',')
               {
                  // For "10,,20" the second comma finds a comma before it and yields 0, giving the
                  // numbers 10, 0, 20.
                  SetNumber(0);
                  SetToken(PathParser.PathToken.Number);
                  return Token();
               }

               // A single comma between two values is only a separator and produces no token of
               // its own.
               continue;
            }

            //  formula reference?
            if (current == '@')
            {
               // For "@3" this yields the value of cell 3. An '@' at the very end of the path, a
               // non-numeric index as in "@x", or a negative one as in "@-2" gives Error.
               var reference = ReadFormulaReference();

               if (reference == null)
               {
                  SetToken(PathParser.PathToken.Error);
                  return Token();
               }

               SetToken(PathParser.PathToken.Number);
               SetNumber(reference.Value);
               return Token();
            }

            //  command?
            if (current == 'M' || current == 'm')
            {
               SetOperation(PathParser.PathOperation.MoveTo);
               SetToken(PathParser.PathToken.Command);
               return Token();
            }
            else if (current == 'l' || current == 'L')
            {
               SetOperation(PathParser.PathOperation.LineTo);
               SetToken(PathParser.PathToken.Command);
               return Token();
            }
            else if (current == 'x' || current == 'X')
            {
               SetOperation(PathParser.PathOperation.Close);
               SetToken(PathParser.PathToken.Command);
               return Token();
            }
            else if (current == 'e' || current == 'E')
            {
               SetOperation(PathParser.PathOperation.End);
               SetToken(PathParser.PathToken.Command);
               return Token();
            }
            else if (current == 'r' || current == 'R')
            {
               SetOperation(PathParser.PathOperation.RlineTo);
               SetToken(PathParser.PathToken.Command);
               return Token();
            }
            else if (!char.IsLetter(current.Value))
            {
               //  a number
               var value = ReadInteger();

               // ReadInteger starts at the current character, so a sign is accepted and "-7" gives
               // -7. A character such as '.', or digits too large for int, make int.TryParse fail,
               // which yields Error.
               if (value == null)
               {
                  SetToken(PathParser.PathToken.Error);
                  return Token();
               }

               SetToken(PathParser.PathToken.Number);
               SetNumber(value.Value);
               return Token();
            }
            else
            {
               // Any other letter, including non-ASCII letters that char.IsLetter accepts, is
               // reported as UnknownCommand and leaves Operation unchanged.
               SetToken(PathParser.PathToken.UnknownCommand);
               return Token();
            }
         }

         SetToken(PathParser.PathToken.Error);
         return Token();
      }

      /// <summary>
      /// Steps past the '@' and reads the cell index that follows it; the evaluator's result is
      /// cast to int.
      /// </summary>
      private int? ReadFormulaReference()
      {
         position++;

         var index = ReadInteger();

         if (index == null || index.Value < 0)
         {
            return null;
         }

         return (int)formulaEvaluator.EvaluateCell(index.Value);
      }

      /// <summary>
      /// Reads the current character plus any digits after it, so the first character may be a
      /// sign. On success the cursor moves to the last character read: at position 4 in "M 0 123"
      /// the substring is "123" and position becomes 6. On failure the cursor stays where it was.
      /// </summary>
      private int? ReadInteger()
      {
         //  end of input reached?
         if (position >= path.Length)
         {
            return null;
         }

         //  Setup substring
         var start = position;
         var size = 1;
         var next = start + 1;

         //  is the current char a digit?
         while (next < path.Length && char.IsDigit(path[next]))
         {
            //  increase size
            next++;
            size++;
         }

         //  use substring
         var substring = path.Substring(start, size);

         //  try parsing to int
         var value = 0;

         if (int.TryParse(substring, out value))
         {
            position += size - 1;

            return value;
         }

         return null;
      }

      /// <summary>
      /// Returns the nearest non-whitespace character before the cursor, or null if there is none.
      /// A cursor past the end is clamped, so the lookback starts from the last character.
      /// </summary>
      private char? PreviousChar()
      {
         var index = position;

         if (index >= path.Length)
         {
            index = path.Length;
         }

         index--;

         while (index >= 0)
         {
            var current = path[index];

            //  ignore white spaces
            if (!char.IsWhiteSpace(current))
            {
               return current;
            }

            index--;
         }

         return null;
      }

      /// <summary>
      /// Trailing whitespace also ends in '\0'. Once the cursor is at or past the end, this returns
      /// '\0' without moving, so further ParsePath calls keep returning EndOfPath.
      /// </summary>
      private char? NextChar()
      {
         if (position >= path.Length)
         {
            return '\0';
         }

         //	increment current position
         position++;

         //  end of string reached?
         while (position < path.Length)
         {
            //  next char
            var current = path[position];

            //  whitespace?
            if (!char.IsWhiteSpace(current))
            {
               return current;
            }

            //  go to next char
            position++;
         }

         return '\0';
      }
      #endregion
   }
}
