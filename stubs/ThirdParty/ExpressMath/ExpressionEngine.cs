// Stand-in for ExpressMath's ExpressionEngine (a commercial math-expression library that cannot
// be had). It keeps the process-wide rounding rule that Global.asax.cs sets from the
// FeeCalculationRoundingRule setting, and evaluates plain arithmetic expressions with it.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace ExpressMath
{
    public class ExpressionEngine
    {
        /// <summary>
        /// How a value exactly halfway between two results is rounded.
        /// </summary>
        public enum RoundingTieBreakingRule
        {
            AwayFromZero = 0,
            ToEven = 1,
            TowardZero = 2,
            Up = 3,
            Down = 4
        }

        /// <summary>
        /// The rule Round applies; set once at start-up from the site settings.
        /// </summary>
        public static RoundingTieBreakingRule RoundingRule { get; set; } = RoundingTieBreakingRule.AwayFromZero;

        /// <summary>
        /// Rounds value to the given number of decimals, breaking ties by RoundingRule.
        /// </summary>
        public static decimal Round(decimal value, int decimals)
        {
            switch (RoundingRule)
            {
                case RoundingTieBreakingRule.ToEven:
                    return Math.Round(value, decimals, MidpointRounding.ToEven);
                case RoundingTieBreakingRule.AwayFromZero:
                    return Math.Round(value, decimals, MidpointRounding.AwayFromZero);
            }

            decimal scale = 1m;
            for (int i = 0; i < decimals; i++)
            {
                scale *= 10m;
            }
            decimal scaled = value * scale;
            decimal floor = Math.Floor(scaled);
            decimal fraction = scaled - floor;
            decimal result;
            if (fraction > 0.5m)
            {
                result = floor + 1;
            }
            else if (fraction < 0.5m)
            {
                result = floor;
            }
            else if (RoundingRule == RoundingTieBreakingRule.Up)
            {
                result = floor + 1;
            }
            else if (RoundingRule == RoundingTieBreakingRule.Down)
            {
                result = floor;
            }
            else
            {
                result = scaled > 0 ? floor : floor + 1;
            }
            return result / scale;
        }

        /// <summary>
        /// Evaluates an arithmetic expression: decimal numbers, + - * /, unary minus and
        /// parentheses, with the usual precedence. Names in variables stand for their values
        /// (case-insensitive). Throws FormatException for anything else.
        /// </summary>
        public static decimal Evaluate(string expression, IDictionary<string, decimal> variables = null)
        {
            var parser = new Parser(expression ?? string.Empty, variables);
            decimal value = parser.ParseExpression();
            parser.SkipSpaces();
            if (!parser.AtEnd)
            {
                throw new FormatException("Unexpected text in expression at position " + parser.Position + ": " + expression);
            }
            return value;
        }

        private class Parser
        {
            private readonly string _text;
            private readonly IDictionary<string, decimal> _variables;

            public int Position { get; private set; }

            public bool AtEnd
            {
                get { return Position >= _text.Length; }
            }

            public Parser(string text, IDictionary<string, decimal> variables)
            {
                _text = text;
                _variables = variables == null
                    ? new Dictionary<string, decimal>(StringComparer.OrdinalIgnoreCase)
                    : new Dictionary<string, decimal>(variables, StringComparer.OrdinalIgnoreCase);
            }

            public void SkipSpaces()
            {
                while (!AtEnd && char.IsWhiteSpace(_text[Position]))
                {
                    Position++;
                }
            }

            private bool Take(char c)
            {
                SkipSpaces();
                if (!AtEnd && _text[Position] == c)
                {
                    Position++;
                    return true;
                }
                return false;
            }

            public decimal ParseExpression()
            {
                decimal value = ParseTerm();
                while (true)
                {
                    if (Take('+'))
                    {
                        value += ParseTerm();
                    }
                    else if (Take('-'))
                    {
                        value -= ParseTerm();
                    }
                    else
                    {
                        return value;
                    }
                }
            }

            private decimal ParseTerm()
            {
                decimal value = ParseFactor();
                while (true)
                {
                    if (Take('*'))
                    {
                        value *= ParseFactor();
                    }
                    else if (Take('/'))
                    {
                        decimal divisor = ParseFactor();
                        if (divisor == 0)
                        {
                            throw new DivideByZeroException("Division by zero in expression: " + _text);
                        }
                        value /= divisor;
                    }
                    else
                    {
                        return value;
                    }
                }
            }

            private decimal ParseFactor()
            {
                if (Take('-'))
                {
                    return -ParseFactor();
                }
                if (Take('+'))
                {
                    return ParseFactor();
                }
                if (Take('('))
                {
                    decimal inner = ParseExpression();
                    if (!Take(')'))
                    {
                        throw new FormatException("Missing ')' in expression: " + _text);
                    }
                    return inner;
                }

                SkipSpaces();
                int start = Position;
                if (!AtEnd && (char.IsDigit(_text[Position]) || _text[Position] == '.'))
                {
                    while (!AtEnd && (char.IsDigit(_text[Position]) || _text[Position] == '.'))
                    {
                        Position++;
                    }
                    return decimal.Parse(_text.Substring(start, Position - start), NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture);
                }
                if (!AtEnd && (char.IsLetter(_text[Position]) || _text[Position] == '_'))
                {
                    while (!AtEnd && (char.IsLetterOrDigit(_text[Position]) || _text[Position] == '_'))
                    {
                        Position++;
                    }
                    string name = _text.Substring(start, Position - start);
                    decimal variable;
                    if (_variables.TryGetValue(name, out variable))
                    {
                        return variable;
                    }
                    throw new FormatException("Unknown name '" + name + "' in expression: " + _text);
                }
                throw new FormatException("Number expected at position " + Position + " in expression: " + _text);
            }
        }
    }
}
