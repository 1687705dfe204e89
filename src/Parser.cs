/*
 * Turns one line of expression text into a tree of SALExpression nodes by recursive descent, and
 * also provides static helpers that relate DataType values to type codes, assignment rules and
 * type-name strings. Parse tokenizes the text into the mcTokens field, which the private parse
 * methods read through integer positions: each takes a start index and writes the index of the
 * first token it did not consume into its ref end argument. Precedence runs from ParseExp (AND/OR)
 * through NOT/new, comparisons, + - ||, * /, & |, unary signs and calls down to ParseSingleton for
 * literals, references and parenthesized groups. The field is set only while Parse runs and is
 * cleared again on every exit from it. Errors surface as SALParseException with a specific
 * ErrorCode.
 */
using Elmerio.Sal.SymbolTable;
namespace Elmerio.Sal.Compiler{
public class Parser 
{
	/// <summary>
	/// Token list for the Parse call in progress, set from the tokenizer at the start of Parse and
	/// reset to null on each of its exit paths and by Clear; PeekOpToken and the other readers
	/// depend on it being set.
	/// </summary>
	private TokenList mcTokens;
    /// <summary>
    /// In set-statement mode the text must read reference = expression: the left side is parsed and
    /// returned through objRef, and only the right side is returned as the result. Otherwise the
    /// whole text is one expression. Example: with bSetStatement true, "x = a + 1" gives objRef for
    /// x and an OpAdd tree for a + 1, while "f(1) = 2" fails with ParserErrLeftExpNotRef because
    /// the left side parses as a function call.
    /// </summary>
    public SALExpression Parse(string strExpression, bool bSetStatement, ref string strComment, ref SALReference objRef) 
	{
		int lPos = 0;
		int lStart = 0;
		Tokenizer tokenizer ;

		try 
		{
			tokenizer = new Tokenizer();
			tokenizer.Tokenize(strExpression);
			mcTokens = tokenizer.Tokens;
			tokenizer = null;
			SALExpression expTemp;
			if (bSetStatement) 
			{
				// ParseFunctionCall is used instead of ParseExp so that the left side stops in
				// front of the "=" rather than swallowing it as an equality comparison.
				expTemp = ParseFunctionCall(0, ref lStart);
				if (expTemp.ExpressionType != SALExpression.ExpType.ExpTypeReference) 
				{
					throw new SALParseException(ErrorCode.ParserErrLeftExpNotRef, ErrorSeverity.SevereError);
				}
				else 
				{
					objRef = (SALReference) expTemp.Singleton;
					expTemp = null;
					// After this check lStart points at the first token of the right-hand side,
					// which ParseExp below starts from.
					if (PeekOpToken(lStart) == "=") 
					{
						lStart++;
					}
					else 
					{
						throw new SALParseException(ErrorCode.ParserErrMissingEQIn, ErrorSeverity.SevereError);
					}
				}
			}
			else 
			{
				lStart = 0;
			}
			// lPos receives the index just past the parsed expression; anything left after it
			// other than one trailing comment is rejected below.
			SALExpression exp = ParseExp(lStart, ref lPos);
			// We stipulate that the final token may be a comment.
			if (lPos < mcTokens.Count) 
			{
				if (mcTokens.Item(lPos).TokenType == Token.SalTokenType.TokenComment) 
				{
					lPos++;
				}
			}
			// Example: "a b" parses a, stops at position 1 with b unconsumed, and fails here with
			// ParserErrExtraTokens; a comment followed by further tokens fails the same way.
			if (lPos < mcTokens.Count) 
			{
				throw new SALParseException(ErrorCode.ParserErrExtraTokens, ErrorSeverity.SevereError);
			}
			// The token list is dropped on success as well as in both catch blocks, so no tokens
			// outlive the call.
			mcTokens = null;
			tokenizer = null;
			return exp;
		}
		catch (SALParseException e) 
		{
			mcTokens = null;
			tokenizer = null;
			throw e;
		}
		catch 
		{
			mcTokens = null;
			tokenizer = null;
			throw new SALParseException(ErrorCode.ParserErrMisc, ErrorSeverity.SevereError);
		}
	}
			

	/// <summary>
	/// Parse already nulls this field on every exit path; this lets a caller release it explicitly
	/// as well.
	/// </summary>
	public void Clear() 
	{
		mcTokens = null;
	}

    /// <summary>
    /// Lowest precedence level. AND and OR share one level and nest to the right, because the right
    /// operand is a full recursive ParseExp. Example: "a AND b OR c" becomes AND(a, OR(b, c)), not
    /// OR(AND(a, b), c).
    /// </summary>
    private SALExpression ParseExp(int lStartPos, ref int lEndPos) 
	{
	    SALExpression exp;
		int pos = 0;
		SALExpression expNew;
	    exp = ParseNotOrNew(lStartPos, ref pos);
	    // ToUpper makes the keyword match in any letter case, so "and", "And" and "AND" are all
	    // recognised.
	    string opTok = PeekOpToken(pos).ToUpper();
	    if (opTok == "AND" || opTok == "OR") 
		{
		    expNew = new SALExpression();
			// The recursive call receives pos + 1 as its start and writes its end back into pos,
			// so afterwards pos points past the whole right operand and becomes this call's end.
			expNew.InitVals(opTok == "AND"?
				OperatorType.OpAnd:
				OperatorType.OpOr, exp, ParseExp(pos + 1, ref pos));
	    }
	    else 
		{
		    expNew = exp;
	    }
	    lEndPos = pos;
		return expNew;
    }


    /// <summary>
    /// Handles prefix NOT (any letter case) and the operator token "new" (exact lower case), each
    /// applied to an operand parsed again at this same level, so "NOT NOT x" nests two OpNot nodes;
    /// anything else drops to the comparison level.
    /// </summary>
    private SALExpression ParseNotOrNew(int lStartPos, ref int lEndPos) 
	{
		SALExpression exp, exp2;
	    int lPos = lStartPos;
	    if (PeekOpToken(lPos).ToUpper() == "NOT") 
		{
			exp = new SALExpression();
			exp2 = ParseNotOrNew(lPos + 1, ref lEndPos);
			// NOT over an equality is folded into the comparison node instead of wrapping it, so
			// "NOT a = b" yields one OpNotEquals(a, b) node and the node created above is
			// discarded. Only the top node is inspected: "NOT a = b < c" turns the outer = into !=
			// and leaves the inner < as it is.
			if(exp2.OpType == OperatorType.OpEquals)
			{
				exp2.OpType = OperatorType.OpNotEquals;
				exp = exp2;
			}
			else
			{
				exp.InitVals(OperatorType.OpNot, exp2, null);
			}
	    }
	    else if (PeekOpToken(lPos) == "new" && PeekOpToken(lPos + 1) != "(")
		{ 
			exp = new SALExpression();
			exp2 = ParseNotOrNew(lPos + 1, ref lEndPos);
		    exp.InitVals(OperatorType.OpNew, exp2, null);
	    }
	    else
		{
		    exp = ParseComparison(lStartPos, ref lEndPos);
		}
	    return exp;
    }

    /// <summary>
    /// Comparison level. The left operand comes from ParseAdditive; the right operand is another
    /// ParseComparison, so chains nest to the right: "a &lt; b = c" gives OpLessThan(a, OpEquals(b,
    /// c)). NOT is only looked for at the start of operands parsed through ParseNotOrNew, not in
    /// this right operand.
    /// </summary>
    private SALExpression ParseComparison(int lStartPos, ref int lEndPos) 
	{
	    SALExpression exp;
	    int lPos = 0;
	    SALExpression expNew; 
	    // OpConcat is only a placeholder; byOpType is read only when foundOp is true, and by then
	    // one of the cases has overwritten it.
	    OperatorType byOpType = 
			OperatorType.OpConcat;
		SALExpression expExcess = null;

	    exp = ParseAdditive(lStartPos, ref lPos, true, ref expExcess);
		bool foundOp = true;
		switch (PeekOpToken(lPos)) 
		{
		case "=":
			byOpType = OperatorType.OpEquals;
			break;
		case "!=":
			byOpType = OperatorType.OpNotEquals;
			break;
		case "<":
			byOpType = OperatorType.OpLessThan;
			break;
		case ">":
			byOpType = OperatorType.OpGreaterThan;
			break;
		case ">=":
			byOpType = OperatorType.OpGTEquals;
			break;
		case "<=":
			byOpType = OperatorType.OpLTEquals;
			break;
		default:
			foundOp = false;
			break;
		}
		if (foundOp) 
		{
			expNew = new SALExpression();
			expNew.InitVals(byOpType, exp, ParseComparison(lPos + 1, ref lPos));
		}
		else 
		{
			expNew = exp;
		}
	
	    lEndPos = lPos;
	    return expNew;
	}


    /// <summary>
    /// Handles + - and || at one level, left-associative. On the first call the left operand is
    /// parsed by ParseMultiplicative; on later calls the tree built so far arrives in objPrev and
    /// becomes the left operand, so each operator found wraps everything to its left. Example: for
    /// "a - b + c" the first call builds OpSub(a, b) and passes it on, the second builds
    /// OpAdd(OpSub(a, b), c), and the third sees no operator and returns that tree unchanged.
    /// </summary>
    private SALExpression ParseAdditive(int lStartPos, ref int lEndPos, bool bIsFirstCall, ref SALExpression objPrev) 
	{
	    SALExpression exp, expNew, expNew2;
	    int lPos;
	    OperatorType byOpType = 
			OperatorType.OpConcat;
	    SALExpression expExcess = null;
	
	    lPos = lStartPos;
	    if (bIsFirstCall) 
		{
		    exp = ParseMultiplicative(lPos, ref lPos, true, ref expExcess);
	    }
	    else 
		{
		    exp = objPrev;
	    }
	    bool pbFound = true;
		switch(PeekOpToken(lPos))
		{
			case "+":
			    byOpType = OperatorType.OpAdd;
				break;
			case "-":
			    byOpType = OperatorType.OpSub;
				break;
			// The two-character || maps to OpConcat and shares precedence with + and -, unlike the
			// single | handled in ParseBitwise.
			case "||":
			    byOpType = OperatorType.OpConcat;
				break;
			default:
				pbFound = false;
				break;
		}
			    

	    if (pbFound) 
		{
		    expNew = ParseMultiplicative(lPos + 1, ref lPos, true, ref expExcess);
		    expNew2 = new SALExpression();
		    expNew2.InitVals(byOpType, exp, expNew);
		    // Continue with the new node as objPrev; lPos now points just after the right operand,
		    // where the next operator, if any, sits.
		    expNew = ParseAdditive(lPos, ref lPos, false, ref expNew2);
	    }
	    else 
		{
		    expNew = exp;
	    }
	    lEndPos = lPos;
	    return expNew;
	}


    /// <summary>
    /// Same left-associative scheme as ParseAdditive for * and /, with operands from ParseBitwise.
    /// Because &amp; and | are parsed below this level they bind tighter than * and /: "a * b &amp;
    /// c" gives OpMultiply(a, OpBitAnd(b, c)).
    /// </summary>
    private SALExpression ParseMultiplicative(int lStartPos, ref int lEndPos, bool bIsFirstCall, ref SALExpression objPrev) 
	{
	    SALExpression exp, expNew, expNew2;
	    int lPos;
	    OperatorType byOpType = 
			OperatorType.OpConcat;
	    SALExpression expExcess = null;
	
	    lPos = lStartPos;
	    if (bIsFirstCall) 
		{
		    exp = ParseBitwise(lPos, ref lPos, true, ref expExcess);
	    }
	    else 
		{
		    exp = objPrev;
	    }
	    bool pbFound = true;
		switch(PeekOpToken(lPos))
		{
			case "*":
			    byOpType = OperatorType.OpMultiply;
				break;
			case "/":
			    byOpType = OperatorType.OpDivide;
				break;
			default:
				pbFound = false;
				break;
		}
			    

	    if (pbFound) 
		{
		    expNew = ParseBitwise(lPos + 1, ref lPos, true, ref expExcess);
		    expNew2 = new SALExpression();
		    expNew2.InitVals(byOpType, exp, expNew);
		    expNew = ParseMultiplicative(lPos, ref lPos, false, ref expNew2);
	    }
	    else 
		{
		    expNew = exp;
	    }
	    lEndPos = lPos;
	    return expNew;
	}

    /// <summary>
    /// Tightest binary level: single &amp; and | over ParseUnary operands, left-associative by the
    /// same objPrev scheme, so "a &amp; b | c" gives OpBitOr(OpBitAnd(a, b), c).
    /// </summary>
    private SALExpression ParseBitwise(int lStartPos, ref int lEndPos, bool bIsFirstCall, ref SALExpression objPrev) 
	{
	    SALExpression exp, expNew, expNew2;
	    int lPos;
	    OperatorType byOpType = 
			OperatorType.OpConcat;

	    lPos = lStartPos;
	    if (bIsFirstCall) 
		{
		    exp = ParseUnary(lPos, ref lPos);
	    }
	    else 
		{
		    exp = objPrev;
	    }
	    bool pbFound = true;
		switch(PeekOpToken(lPos))
		{
			case "&":
			    byOpType = OperatorType.OpBitAnd;
				break;
			case "|":
			    byOpType = OperatorType.OpBitOr;
				break;
			default:
				pbFound = false;
				break;
		}
			    

	    if (pbFound) 
		{
		    expNew = ParseUnary(lPos + 1, ref lPos);
		    expNew2 = new SALExpression();
		    expNew2.InitVals(byOpType, exp, expNew);
		    expNew = ParseBitwise(lPos, ref lPos, false, ref expNew2);
	    }
	    else 
		{
		    expNew = exp;
	    }
	    lEndPos = lPos;
	    return expNew;
	}


    /// <summary>
    /// Prefix signs recurse on themselves before any binary operator is looked at, so they bind
    /// tighter than every binary operator: "-a * b" is OpMultiply(OpUnaryMinus(a), b), and two
    /// consecutive "-" tokens nest two OpUnaryMinus nodes. lEndPos is set by the innermost call.
    /// </summary>
    private SALExpression ParseUnary(int lStartPos, ref int lEndPos) 
	{
	    SALExpression expNew;
	    int lPos = lStartPos;
	    /* Parse a unary '-+' level operator */
	
	    if (PeekOpToken(lPos) == "-") 
		{
		    expNew = new SALExpression();
		    expNew.InitVals(OperatorType.OpUnaryMinus, ParseUnary(lPos + 1, ref lEndPos),
				    null);
	    }
	    else if (PeekOpToken(lPos) == "+") 
		{
		    expNew = new SALExpression();
		    expNew.InitVals(OperatorType.OpUnaryPlus, ParseUnary(lPos + 1, ref lEndPos),
				    null);
	    }
	    else
		{
		    expNew = ParseFunctionCall(lStartPos, ref lEndPos);
		}
	    return expNew;
	}

    /// <summary>
    /// A reference followed by "(" becomes a call with its argument list; any other singleton, or a
    /// reference without "(", is returned unchanged. After the closing parenthesis a "." or ".."
    /// continues the chain: the rest is parsed recursively and this call is attached in front of it
    /// as a FunCall-type reference. Example: "f(x).g(y)" returns the call g(y) whose FunctionRef is
    /// a Dot node with BeforeDot holding the FunCall reference to f(x) and AfterDot holding g.
    /// </summary>
    private SALExpression ParseFunctionCall(int lStartPos, ref int lEndPos) 
	{
		SALExpression expFirst, expNew, expTemp;
		SALFunctionCall funcNew = null;
		int lPos = 0;
		expFirst = ParseSingleton(lStartPos, ref lPos);
		// A literal or parenthesized expression followed by "(" is not treated as a call; the "("
		// is left unconsumed for the caller.
		if (PeekOpToken(lPos) == "(" && expFirst.ExpressionType == SALExpression.ExpType.ExpTypeReference) 
		{ //is a function call.		
			SalExpressionList args = new SalExpressionList();
			// ParseArgList leaves lPos on the closing parenthesis rather than past it. If an
			// argument is followed by anything other than "," or ")", lPos is never moved and
			// stays on the opening "(", so the check below reports ParserErrMissingParen.
			ParseArgList(lPos + 1, ref lPos, args);
			if(PeekOpToken(lPos) != ")")
			{
				throw new SALParseException(ErrorCode.ParserErrMissingParen, ErrorSeverity.SevereError);
			}
			lPos++;
			expNew = new SALExpression();
			funcNew = new SALFunctionCall();
			funcNew.args = args;
			funcNew.FunctionRef = (SALReference)(expFirst.Singleton);

			string tokenInfo = PeekOpToken(lPos);
			// Dot chaining is only handled here after a call; a plain reference's own dots were
			// already consumed inside ParseSingleton through ParseRefRecursive.
			if(tokenInfo == ".." || tokenInfo == ".")
			{
				expTemp = this.ParseFunctionCall(lPos + 1, ref lPos);
				SALReference refNew = new SALReference();
				refNew.RefDotType = DotType.FunCall;
				refNew.FunctionCall = funcNew;
				// If the remainder ends in a call, the prefix goes onto that call's FunctionRef
				// and the call itself is returned; if it is a plain reference, the prefixed
				// reference is stored in the new expression created above.
				switch(expTemp.ExpressionType)
				{
					case SALExpression.ExpType.ExpTypeFunctionCall:
						SALFunctionCall funcTemp = (SALFunctionCall)expTemp.Singleton;
						SALReference oldRef = funcTemp.FunctionRef;
						oldRef = AddNewPrefixToRef(oldRef, refNew, tokenInfo == "..");
						funcTemp.FunctionRef = oldRef;
						expTemp.Singleton = funcTemp;
						expNew = expTemp;
						break;

					case SALExpression.ExpType.ExpTypeReference:
						expNew.Singleton = AddNewPrefixToRef((SALReference)expTemp.Singleton, refNew, tokenInfo == "..");
						expNew.ExpressionType = SALExpression.ExpType.ExpTypeReference;
						break;
				}
			}
			else
			{
				expNew.Singleton = funcNew;
				expNew.ExpressionType = SALExpression.ExpType.ExpTypeFunctionCall;
			}		
		}
		else
		{
			expNew = expFirst;
		}
		lEndPos = lPos;
		expFirst = null;
		funcNew = null;
		return expNew;				
	}
	/// <summary>
	/// Builds a new dot node with the prefix as BeforeDot and the old reference as AfterDot,
	/// leaving objOldRef unchanged. The old reference is not descended into, so for "f(x).a.b" the
	/// result is Dot(FunCall f(x), Dot(a, b)).
	/// </summary>
	private SALReference AddNewPrefixToRef(SALReference objOldRef, SALReference objPrefix, bool bIsDoubleDot)
	{
		SALReference newRef = new SALReference();

		if (bIsDoubleDot) 
		{
		    newRef.RefDotType = DotType.DoubleDot;
		}
		else 
		{
		    newRef.RefDotType = DotType.Dot;
		}
		newRef.AfterDot = objOldRef;
		newRef.BeforeDot = objPrefix;
		return newRef;		
	}

    /// <summary>
    /// Empty parentheses give an empty list with lEndPos on the ")". Otherwise the first argument
    /// is a full ParseExp and the remaining ones are left to ParseMoreArgs. The return value is
    /// always true; problems show up only as exceptions or as lEndPos not being moved.
    /// </summary>
    private bool ParseArgList(int lStartPos, ref int lEndPos, SalExpressionList cArgs) 
	{
	    int lPos = 0;
	    if (PeekOpToken(lStartPos) == ")") 
		{
		    lEndPos = lStartPos;
	    }
	    else 
		{
		    SALExpression exp = ParseExp(lStartPos, ref lPos);
		    cArgs.Add(exp);
		    ParseMoreArgs(lPos, ref lEndPos, cArgs);
	    }
	    return true;
	}

    /// <summary>
    /// Each "," adds one more full expression and recurses, one level per argument; ")" stops with
    /// lEndPos on it. Any other token assigns nothing to lEndPos, which the caller then treats as
    /// an unclosed call. Example: "f(a, b)" adds a in ParseArgList, adds b here after the comma,
    /// and stops at ")"; "f(a,)" fails in ParseSingleton because ")" is no operand.
    /// </summary>
    private bool ParseMoreArgs(int lStartPos, ref int lEndPos, SalExpressionList cArgs) 
	{
	    int lPos = 0;
	    if (PeekOpToken(lStartPos) == ")") 
		{
		    lEndPos = lStartPos;
	    }
	    else if (PeekOpToken(lStartPos) == ",") 
		{
		    SALExpression exp = ParseExp(lStartPos + 1, ref lPos);
		    cArgs.Add(exp);
		    ParseMoreArgs(lPos, ref lEndPos, cArgs);
	    }	
	    return true;
	}

    /// <summary>
    /// Dispatches on the token class from PeekOpToken: literals, identifiers or a leading "..", and
    /// parenthesized groups. Anything else, including running past the last token, where
    /// PeekOpToken returns an empty string, raises ParserErrMissingOperand.
    /// </summary>
    private SALExpression ParseSingleton(int lStartPos, ref int lEndPos) 
	{
	    SALExpression expNew;
	    int lPos;
	    int lPos2 = 0;
	    lPos = lStartPos;
		string tokenInfo = PeekOpToken(lPos);
	    switch (tokenInfo) 
		{
		case "Literal":
			expNew = ParseLiteral(lPos, ref lEndPos);
			break;
		case "ID":
		case "..":
			expNew = ParseReference(lPos, ref lEndPos);
			break;
		case "(":
			expNew = ParseExp(lPos + 1, ref lPos2);
			if (PeekOpToken(lPos2) == ")") 
			{
				lPos2++;
			}
			else 
			{
				throw new SALParseException(ErrorCode.ParserErrMissingParen, ErrorSeverity.SevereError);
			}
			tokenInfo = PeekOpToken(lPos2);
			// A parenthesized group followed by "." or ".." is parsed again from its "(" as a
			// reference, so "(a).b" becomes Dot(a, b) and the expression parsed above is dropped.
			if (tokenInfo == "." || tokenInfo == "..") 
			{
				expNew = ParseReference(lPos, ref lPos2);
			}
			lEndPos = lPos2;
			break;
		default:
			throw new SALParseException(ErrorCode.ParserErrMissingOperand, ErrorSeverity.SevereError);
		}
	
	    return expNew;
    }


    /// <summary>
    /// Copies the data type and raw text of the single literal token into a new SALLiteral; the
    /// text is not converted here, and lEndPos moves on by one token.
    /// </summary>
    private SALExpression ParseLiteral(int lStartPos, ref int lEndPos) 
	{
	    SALExpression expNew = new SALExpression();
	    expNew.ExpressionType = SALExpression.ExpType.ExpTypeLiteral;
	    expNew.Singleton = new SALLiteral();
	    ((SALLiteral) expNew.Singleton).DataType = mcTokens.Item(lStartPos).DataType;
	    ((SALLiteral) expNew.Singleton).Text = mcTokens.Item(lStartPos).Text;
	    lEndPos = lStartPos + 1;
	    return expNew;
	}

    /// <summary>
    /// A leading ".." followed by an identifier gives a DoubleDot reference with only BaseText set,
    /// consuming two tokens and taking no further dots or subscripts; every other form is parsed by
    /// ParseRefRecursive.
    /// </summary>
    private SALExpression ParseReference(int lStartPos, ref int lEndPos) 
	{
	    SALExpression expNew;
	    SALReference refNew = null;
	
	    if (PeekOpToken(lStartPos) == "..") 
		{
		    if (PeekOpToken(lStartPos + 1) == "ID") 
			{
				refNew = new SALReference();
			    refNew.BaseText = mcTokens.Item(lStartPos + 1).Text;
			    refNew.RefDotType = DotType.DoubleDot;
			    lEndPos = lStartPos + 2;
		    }
	    }
	    else 
		{
		    refNew = ParseRefRecursive(lStartPos, ref lEndPos);
	    }
	    expNew = new SALExpression();
	    expNew.ExpressionType = SALExpression.ExpType.ExpTypeReference;
	    expNew.Singleton = refNew;
	    return expNew;
	}

    /// <summary>
    /// Reads one reference segment, either an identifier with an optional subscript or column
    /// suffix or a parenthesized reference, and if "." or ".." follows, recurses for the rest, so
    /// dots nest to the right: "a.b..c" gives Dot(a, DoubleDot(b, c)).
    /// </summary>
    private SALReference ParseRefRecursive(int lStartPos, ref int lEndPos) 
	{
	    int lPos = 0;
	    SALReference refNew1 = null;
	    SALReference refNew2 = null;
	    SALReference refNew;
		string strDotType = "";
	
	    if (PeekOpToken(lStartPos) == "(") 
		{
		    refNew1 = ParseRefRecursive(lStartPos + 1, ref lPos);
		    // A parenthesized reference must be followed by an operator whose text starts with
		    // "."; "(a)" alone raises ParserErrMissingDot here, and a missing ")" raises
		    // ParserErrMissingParen.
		    if (PeekOpToken(lPos) == ")" && PeekOpToken(lPos + 1).StartsWith(".")) 
			{
			    strDotType = PeekOpToken(lPos + 1);
				refNew2 = ParseRefRecursive(lPos + 2, ref lEndPos);
			    
		    }
		    else if (PeekOpToken(lPos) == ")") 
			{
				throw new SALParseException(ErrorCode.ParserErrMissingDot, ErrorSeverity.SevereError);
		    }
		    else 
			{
				throw new SALParseException(ErrorCode.ParserErrMissingParen, ErrorSeverity.SevereError);
		    }
	    }
	    else if (mcTokens.Item(lStartPos).TokenType == Token.SalTokenType.TokenIdentifier) 
		{
		    refNew1 = ParseSingleRef(lStartPos, ref lPos);
		    strDotType = PeekOpToken(lPos);
		    if (strDotType == "." || strDotType == "..") 
			{
		    	refNew2 = ParseRefRecursive(lPos + 1, ref lEndPos);
		    }
		    else 
			{
				lEndPos = lPos;
		    }
	    }
	    // The node type follows the operator text, with refNew1 on the left and the recursively
	    // parsed rest on the right; without a dot the single segment is returned as is.
	    if (strDotType == "." || strDotType == "..") 
		{
		    SALReference temp = new SALReference();
		    if (strDotType == ".") 
			{
				temp.RefDotType = DotType.Dot;
			}
			else
			{
				temp.RefDotType = DotType.DoubleDot;
			}
		    temp.BeforeDot = refNew1;
		    temp.AfterDot = refNew2;
		    refNew = temp;
	    }
	    else 
		{
		    refNew = refNew1;
	    }
	    return refNew;
	}

    /// <summary>
    /// Reads one identifier plus at most one suffix: "[" starts a subscript list stored in
    /// ArrayExpressions, and "#" must be followed by an integer literal that becomes ColumnNumber.
    /// Without a suffix ArrayExpressions stays null and ColumnNumber 0. Example: the tokens t, #, 3
    /// are consumed together and give ColumnNumber 3 with lEndPos three tokens on.
    /// </summary>
    private SALReference ParseSingleRef(int lStartPos, ref int lEndPos) 
	{
		System.Collections.ArrayList cExpList = null;

		try 
		{
			SALReference refSingle;
			int lColOffset = 0;
	    
			if (PeekOpToken(lStartPos) == "ID") 
			{
				if (PeekOpToken(lStartPos + 1) == "[") 
				{
					cExpList = new System.Collections.ArrayList();
					ParseArrayRef(lStartPos + 2, ref lEndPos, ref cExpList);
				}
				else if (PeekOpToken(lStartPos + 1) == "#") 
				{
					// The bounds check keeps a "#" at the end of the input from reading past the
					// token list; both that case and a token that is not an integer literal report
					// ParserErrMissingIntegerAfterPound.
					if (lStartPos + 2 < mcTokens.Count) 
					{
						if (mcTokens.Item(lStartPos + 2).TokenType == Token.SalTokenType.TokenLiteral && mcTokens.Item(lStartPos + 2).DataType == TokenDataType.TokenDataInt) 
						{
							// Convert.ToInt32 can still throw FormatException or OverflowException
							// on the literal text, for example for a value above Int32.MaxValue;
							// that is not caught below and becomes ParserErrMisc in Parse.
							lColOffset = System.Convert.ToInt32(mcTokens.Item(lStartPos + 2).Text);
							lEndPos = lStartPos + 3;
						}
						else 
						{
							throw new SALParseException(ErrorCode.ParserErrMissingIntegerAfterPound, ErrorSeverity.SevereError);
						}
					}
					else 
					{
						throw new SALParseException(ErrorCode.ParserErrMissingIntegerAfterPound, ErrorSeverity.SevereError);
					}
				}
				else 
				{
					lEndPos = lStartPos + 1;
				}
			}
			else 
			{
				// A reference segment has to start with an identifier token.
				throw new SALParseException(ErrorCode.ParserErrMissingIDInRef, ErrorSeverity.SevereError);
			}
	
			refSingle = new SALReference();
			refSingle.ArrayExpressions = cExpList;
			cExpList = null;
			refSingle.RefDotType = DotType.NoDot;
			refSingle.BaseText = mcTokens.Item(lStartPos).Text;
			refSingle.ColumnNumber = lColOffset;
			return refSingle;
		}
		catch (SALParseException ex)
		{
			cExpList = null;
			throw ex;
		}
	}
		
    /// <summary>
    /// Parses comma-separated full expressions until "]", leaving lEndPos just past it; the loop
    /// ends only on "]" or by an exception. Each subscript must be present: "[]" fails in
    /// ParseSingleton with ParserErrMissingOperand, and a token other than "," or "]" after a
    /// subscript raises ParserErrMissingCloseBrack. Example: "a[i, j + 1]" adds two expressions.
    /// </summary>
    private bool ParseArrayRef(int lStartPos, ref int lEndPos, ref System.Collections.ArrayList cArgs) 
	{
	    int lPos;
	    SALExpression exp;
	    bool gotCloseBrack = false;

	    lPos = lStartPos;
	    do 
		{
			exp = ParseExp(lPos, ref lPos);
		cArgs.Add(exp);
		if (PeekOpToken(lPos) == ",") 
		{
		    lPos = lPos + 1;
		}
		else if (PeekOpToken(lPos) == "]") 
		{
		    lEndPos = lPos + 1;
		    gotCloseBrack = true;
		}
		else 
		{
			throw new SALParseException(ErrorCode.ParserErrMissingCloseBrack, ErrorSeverity.SevereError);
		}
	    }
		while(!gotCloseBrack);
	    return true;
	}

	#region Helper functions

	
	/// <summary>
	/// Classifies the token at lPos for lookahead: operators come back as their own text,
	/// identifiers, literals and comments as the fixed words "ID", "Literal" and "Comment", and any
	/// other token type or any position at or past the end as an empty string. Because of that,
	/// callers can peek past the end without a bounds check; the comparisons they make are
	/// case-sensitive unless they apply ToUpper first.
	/// </summary>
	private string PeekOpToken(int lPos) 
	{
		if(lPos < mcTokens.Count){
		    switch (mcTokens.Item(lPos).TokenType) 
			{
				case Token.SalTokenType.TokenOperator:
					return mcTokens.Item(lPos).Text;
				case Token.SalTokenType.TokenIdentifier:
					return "ID";
				case Token.SalTokenType.TokenLiteral:
					return "Literal";
				case Token.SalTokenType.TokenComment:
					return "Comment";
				default:
				    return "";
		    }
		}
		return "";
	}

    /// <summary>
    /// These type predicates delegate the descendant relation to DataTypeUtils.
    /// </summary>
    public static bool TypeIsField(DataType eDataType) 
	{
	    return DataTypeUtils.IsDescendantOf(eDataType, DataType.Field);
	}

    public static bool TypeIsWindow(DataType eDataType) 
	{
	    return DataTypeUtils.IsWindowType(eDataType);
	}

    /// <summary>
    /// A type counts as numeric if it descends from either Number or Natural.
    /// </summary>
    public static bool TypeIsNumeric(DataType eDataType) 
	{
		return (DataTypeUtils.IsDescendantOf(eDataType, DataType.Number) || DataTypeUtils.IsDescendantOf(eDataType, DataType.Natural));
	}
    
	public static bool TypeIsString(DataType eDataType) 
	{
    	return DataTypeUtils.IsDescendantOf(eDataType, DataType.String);
    }
    
	/// <summary>
	/// Decides whether a value of newValueType may be stored into destType. Equal types always
	/// pass, and Boolean and Parameter destinations accept any type; otherwise only the pairs
	/// listed under each destination pass, and a destination not listed returns false. The rules
	/// are not symmetric: a Table accepts a Form but not the reverse, and a Long destination
	/// accepts Decimal but not Number.
	/// </summary>
	public static bool AssignmentLegal(DataType destType, DataType newValueType) 
	{
	    if (destType == newValueType) 
		{
		    return true;
		}	
	    switch (destType) 
		{
		case DataType.DateTime:
			if (newValueType == DataType.Date) 
			{
				return true;
			}
			break;
		case DataType.Boolean:
		case DataType.Parameter:
			return true;
		case DataType.Date:
			if (newValueType == DataType.DateTime) 
			{
				return true;
			}
			break;
		case DataType.Messageable:
			return TypeIsWindow(newValueType);
		case DataType.Image:
			switch (newValueType) {
				case DataType.String:
				case DataType.Binary:
					return true;
			}
			break;
		// All six numeric destinations share one source list; Number and Natural are absent from
		// it, so within this group they pass only through the equality check at the top.
		case DataType.Number:
		case DataType.Long:
		case DataType.Decimal:
		case DataType.Natural:
		case DataType.LongChar:
		case DataType.DecimalChar:
			switch (newValueType) 
			{
				case DataType.Decimal:
				case DataType.Long:
				case DataType.DecimalChar:
				case DataType.LongChar:
				case DataType.ColumnDecimal:
					return true;
			}
			break;
		case DataType.SqlStatement:
			if (newValueType == DataType.String) 
			{
				return true;
			}
			break;
		case DataType.Window:
			if (TypeIsWindow(newValueType)) 
			{
				return true;
			}
			break;
		case DataType.Table:
			if (newValueType == DataType.Form) 
			{
				return true;
			}
			break;
		case DataType.Grid:
			if (newValueType == DataType.ChildGrid || newValueType == DataType.ParentGrid)
			{
				return true;
			}
			break;
		case DataType.PictureVariable:
			if (newValueType == DataType.Picture)
			{
				return true;
			}
			break;
		case DataType.ColumnDecimal:
			switch (newValueType) {
				case DataType.Decimal:
				case DataType.DecimalChar:
				case DataType.LongChar:
					return true;
			}
			break;
		case DataType.ColumnString:
			return newValueType == DataType.String;
		default:
			break;
		}
		return false;
	}

	/// <summary>
	/// Maps a type code or long type name to a DataType. A three-letter code followed by "ARRAY" is
	/// split: the code is looked up and the Array flag combined in, so "LNGARRAY" yields Long with
	/// Array. The input must be at least three characters long, or Substring(3) throws. Unknown
	/// names fall back to Object.
	/// </summary>
	public static DataType DatatypeToEnum(string strDataType) 
	{
	    bool bArray;
	    // Only a suffix starting exactly at index 3 counts; the bare word "ARRAY" has "AY" there,
	    // so it reaches the "ARRAY" case below and maps to Array itself.
	    if (strDataType.Substring(3) == "ARRAY") 
		{
		    bArray = true;
		    strDataType = strDataType.Substring(0, 3);
	    }
	    else 
		{
			bArray = false;
	    }

	    DataType eType;
	    switch (strDataType) 
		{
			case "INT":
			case "LNG":
			case "BYT":
				eType = DataType.Long;
				break;
			// Long names sit beside the codes, and they do not always agree: "Number" maps to
			// Decimal while "NUM" maps to Number, and "Date" maps to DateTime while plain Date
			// comes only from "DTE".
			case "Number":
			case "DBL":
				eType = DataType.Decimal;
				break;
			case "NUM":
				eType = DataType.Number;
				break;
			case "NAT":
				eType = DataType.Natural;
				break;
			case "LON":
				eType = DataType.LongChar;
				break;
			case "DEC":
				eType = DataType.DecimalChar;
				break;
			case "FIL":
			case "File Handle":
				eType = DataType.FileHandle;
				break;
			case "DTE":
				eType = DataType.Date;
				break;
			case "BOL":
			case "Boolean":
				eType = DataType.Boolean;
				break;
			case "PRM":
				eType = DataType.Parameter;
				break;
			case "DAT":
			case "Date/Time":
			case "Date":
				eType = DataType.DateTime;
				break;
			case "AST":
				eType = DataType.AlphaString;
				break;
			case "STL":
				eType = DataType.StringLiteral;
				break;
			case "String":
			case "Long String":
			case "STR":
				eType = DataType.String;
				break;
			case "BIN":
			case "Binary":
				eType = DataType.Binary;
				break;
			case "QRY":
				eType = DataType.SqlStatement;
				break;
			case "SQL":
			case "Sql Handle":
				eType = DataType.SqlHandle;
				break;
			case "RPT":
				eType = DataType.Report;
				break;
			case "OBJ":
				eType = DataType.Object;
				break;
			case "FRM":
				eType = DataType.Form;
				break;
			case "GRD":
				eType = DataType.Grid;
				break;
			case "LST":
				eType = DataType.List;
				break;
			case "WIN":
			case "Window Handle":
				eType = DataType.Window;
				break;
			case "CTL":
				eType = DataType.Control;
				break;
			case "FLD":
				eType = DataType.Field;
				break;
			case "PAR":
				eType = DataType.ParentWindow;
				break;
			case "PIC":
				eType = DataType.PictureVariable;
				break;
			case "PCT":
			case "Picture":
				eType = DataType.Picture;
				break;
			case "COL":
				eType = DataType.Column;
				break;
			case "Multiline Field":
			case "Data Field":
			case "TXT":
				eType = DataType.DataField;
				break;
			case "List Box":
			case "LBX":
				eType = DataType.ListBox;
				break;
			case "Line":
				eType = DataType.Line;
				break;
			case "LTV":
				eType = DataType.ListView;
				break;
			case "VLB":
				eType = DataType.VisListBox;
				break;
			case "TRE":
				eType = DataType.TreeView;
				break;
			case "Combo Box":
			case "CMB":
				eType = DataType.ComboBox;
				break;
			case "MDI":
				eType = DataType.Mdi;
				break;
			case "Pushbutton":
			case "BUT":
				eType = DataType.PushButton;
				break;
			case "TOP":
				eType = DataType.TopLevelWindow;
				break;
			case "Check Box":
			case "CHK":
				eType = DataType.CheckBox;
				break;
			case "Option Button":
			case "OPT":
			case "Radio Button":
				eType = DataType.RadioButton;
				break;
			case "CGR":
			case "Child Grid":
			case "Child Table":
				eType = DataType.ChildGrid;
				break;
			case "PGR":
				eType = DataType.ParentGrid;
				break;
			case "TMP":
				eType = DataType.Table;
				break;
			case "ARRAY":
				eType = DataType.Array;
				break;
			case "Class Default":
				eType = DataType.ClassDefault;
				break;
			case "HWD":
				eType = DataType.WindowHandle;
				break;
			case "SCR":
				eType = DataType.ScrollBar;
				break;
			case "TAB":
			case "Tab Bar":
				eType = DataType.TabControl;
				break;
			case "RES":
				eType = DataType.Resource;
				break;
			case "NOD":
				eType = DataType.TreeNode;
				break;
			case "PRB":
				eType = DataType.ProgressBar;
				break;
			case "VNT":
			case "Variant":
				eType = DataType.Variant;
				break;
			case "ACK":
				eType = DataType.Checkable;
				break;
			case "MNU":
				eType = DataType.ContextMenu;
				break;
			case "Date Picker":
			case "CAL":
				eType = DataType.MonthCalendar;
				break;
			case "Date Time Picker":
			case "PIK":
				eType = DataType.DateTimePicker;
				break;
			case "NUD":
				eType = DataType.NumericUpDown;
				break;
			case "SPT":
				eType = DataType.SplitterForm;
				break;
			case "CXT":
				eType = DataType.Context;
				break;
			case "SCN":
			case "Session Handle":
				eType = DataType.Session;
				break;
			case "GRA":
				eType = DataType.Graph;
				break;
			case "QRT":
				eType = DataType.QuickReport;
				break;
			case "VDD":
				eType = DataType.VisDropDownListBox;
				break;
			case "TVD":
				eType = DataType.VisDropDownTreeView;
				break;
			case "MEN":
				eType = DataType.Menu;
				break;
			case "DIR":
				eType = DataType.DirListBox;
				break;
			case "DRT":
				eType = DataType.DirTreeListBox;
				break;
			case "DRI":
				eType = DataType.DriveListBox;
				break;
			case "DRC":
				eType = DataType.DriveComboBox;
				break;
			case "Frame":
				eType = DataType.Frame;
				break;
			case "Group Box":
				eType = DataType.GroupBox;
				break;
			case "Background Text":
				eType = DataType.BackgroundText;
				break;
			default:
				eType = DataType.Object;
				break;
		}
		if (bArray) 
		{
		    // The Array flag is combined bitwise, and LongDataType tests and removes it the same
		    // way.
		    eType = eType | DataType.Array;
		}
	
	    return eType;
	}

    /// <summary>
    /// Produces the type name for a DataType, mostly in IL assembler syntax, as "valuetype
    /// [assembly]Type", "class [assembly]Type" or built-ins such as int32 and uint8[]; some members
    /// map to bare names instead, and unlisted ones to "UNK". The Array flag is removed first, the
    /// element name is chosen, and then, for arrays, wrapped in a generic array class name.
    /// </summary>
    public static string LongDataType(DataType eDataType, string strBaseClass) 
	{
		DataType eValue;
		string strType = "";
	    if ((eDataType & DataType.Array) == DataType.Array) 
		{
		    // This XOR runs only when the Array bit is set, so it clears exactly that bit: Long
		    // with Array becomes Long.
		    eValue = eDataType ^ DataType.Array;

	    }
	    else 
		{
			eValue = eDataType;
	    }
	    switch (eValue) 
		{
			case DataType.Long:
				strType = "valuetype [SalNumberDate]TorbeTix.SalCompatibility.SalSystem.SalLong";
				break;
			case DataType.Decimal:
				strType = "valuetype [SalNumberDate]TorbeTix.SalCompatibility.SalSystem.SalDecimal";
				break;
			case DataType.Number:
				strType = "valuetype [SalNumberDate]TorbeTix.SalCompatibility.SalSystem.SalDecimal";
				break;
			case DataType.Boolean:
				strType = "bool";
				break;
			case DataType.Parameter:
				strType = "object";
				break;
			case DataType.DateTime:
				strType = "valuetype [SalNumberDate]TorbeTix.SalCompatibility.SalSystem.SalDate";
				break;
			case DataType.LongChar:
				strType = "int64";
				break;
			case DataType.DecimalChar:
				strType = "valuetype [mscorlib]System.Decimal";
				break;
			case DataType.FileHandle:
				strType = "int32";
				break;
			case DataType.Integer:
				strType = "int32";
				break;
			case DataType.Date:
				strType = "valuetype [mscorlib]System.DateTime";
				break;
			case DataType.String:
			case DataType.AlphaString:
				strType = "string";
				break;
			case DataType.StringLiteral:
				strType = "string";
				break;
			case DataType.Binary:
				strType = "uint8[]";
				break;
			case DataType.SqlStatement:
				strType = "class [SalDatabase3]TorbeTix.SalCompatibility.Database.SqlStatement";
				break;
			case DataType.SqlHandle:
				strType = "class [SalDatabase3]TorbeTix.SalCompatibility.Database.SqlHandle";
				break;
			case DataType.Object:
				strType = "class [SalSystem3]TorbeTix.SalCompatibility.SalSystem.SalFunctionalClass";
				break;
			case DataType.Form:
				strType = "class [SalWindowsM]TorbeTix.SalCompatibility.Windows.SalForm";
				break;
			case DataType.Grid:
				strType = "class [SalWindowsM]TorbeTix.SalCompatibility.Windows.ISalGrid";
				break;
			case DataType.List:
				strType = "class [SalWindowsM]TorbeTix.SalCompatibility.Windows.ISalList";
				break;
			case DataType.Window:
				strType = "class [SalWindowsM]TorbeTix.SalCompatibility.Windows.ISalWindow";
				break;
			case DataType.Control:
				strType = "class [SalWindowsM]TorbeTix.SalCompatibility.Windows.ISalControl";
				break;
			case DataType.Field:
				strType = "class [SalWindowsM]TorbeTix.SalCompatibility.Windows.ISalField";
				break;
			case DataType.ParentWindow:
				strType = "class [SalWindowsM]TorbeTix.SalCompatibility.Windows.ISalParentWindow";
				break;
			case DataType.Picture:
				strType = "class [SalWindowsM]TorbeTix.SalCompatibility.Windows.SalPictureBox";
				break;
			case DataType.PictureVariable:
				strType = "class [SalWindowsM]TorbeTix.SalCompatibility.Windows.ISalPicture";
				break;
			case DataType.PushButton:
				strType = "class [SalWindowsM]TorbeTix.SalCompatibility.Windows.SalButton";
				break;
			case DataType.CheckBox:
				strType = "class [SalWindowsM]TorbeTix.SalCompatibility.Windows.SalCheckBox";
				break;
			case DataType.RadioButton:
				strType = "class [SalWindowsM]TorbeTix.SalCompatibility.Windows.SalRadioButton";
				break;
			case DataType.ListBox:
				strType = "class [SalWindowsM]TorbeTix.SalCompatibility.Windows.SalListBox";
				break;
			case DataType.ComboBox:
				strType = "class [SalWindowsM]TorbeTix.SalCompatibility.Windows.SalComboBox";
				break;
			case DataType.ParentGrid:
				strType = "class [SalWindowsM]TorbeTix.SalCompatibility.Windows.SalTopLevelGrid";
				break;
			case DataType.Column:
				strType = "class [SalWindowsM]TorbeTix.SalCompatibility.Windows.SalColumn";
				break;
			case DataType.ColumnBinary:
				strType = "class [SalWindowsM]TorbeTix.SalCompatibility.Windows.SalColumnBinary";
				break;
			case DataType.ColumnDate:
				strType = "class [SalWindowsM]TorbeTix.SalCompatibility.Windows.SalColumnDate";
				break;
			case DataType.ColumnDecimal:
				strType = "class [SalWindowsM]TorbeTix.SalCompatibility.Windows.SalColumnDecimal";
				break;
			case DataType.ColumnString:
				strType = "class [SalWindowsM]TorbeTix.SalCompatibility.Windows.SalColumnString";
				break;
			case DataType.ChildGrid:
				strType = "class [SalWindowsM]TorbeTix.SalCompatibility.Windows.SalChildGrid";
				break;
			case DataType.DataField:
				strType = "class [SalWindowsM]TorbeTix.SalCompatibility.Windows.SalTextBox";
				break;
			case DataType.Mdi:
				strType = "class [SalWindowsM]TorbeTix.SalCompatibility.Windows.SalMDI";
				break;
			case DataType.TopLevelWindow:
				strType = "class [SalWindowsM]TorbeTix.SalCompatibility.Windows.ISalTopLevelWindow";
				break;
			case DataType.WindowHandle:
				strType = "Window Handle";
				break;
			case DataType.ScrollBar:
				strType = "class [SalWindowsM]TorbeTix.SalCompatibility.Windows.ISalScrollBar";
				break;
			case DataType.TabControl:
				strType = "class [SalWindowsM]TorbeTix.SalCompatibility.Windows.SalTabControl";
				break;
			case DataType.TabPage:
				strType = "class [SalWindowsM]TorbeTix.SalCompatibility.Windows.SalTabPage";
				break;
			case DataType.Frame:
				strType = "class [SalWindowsM]TorbeTix.SalCompatibility.Windows.SalFrame";
				break;
			case DataType.GroupBox:
				strType = "class [SalWindowsM]TorbeTix.SalCompatibility.Windows.SalGroupBox";
				break;
			case DataType.BackgroundText:
				strType = "class [SalWindowsM]TorbeTix.SalCompatibility.Windows.SalLabel";
				break;
			case DataType.Resource:
				strType = "object";
				break;
			case DataType.ProgressBar:
				strType = "class [SalWindowsM]TorbeTix.SalCompatibility.Windows.SalProgressBar";
				break;
			case DataType.ListView:
				strType = "class [SalWindowsM]TorbeTix.SalCompatibility.Windows.SalListView";
				break;
			case DataType.VisListBox:
				strType = "VisListBox";
				break;
			case DataType.TreeView:
				strType = "class [SalWindowsM]TorbeTix.SalCompatibility.Windows.SalTreeView";
				break;
			case DataType.TreeNode:
				strType = "TreeNode";
				break;
			case DataType.Variant:
				strType = "SalVariant";
				break;
			case DataType.Checkable:
				strType = "class [SalWindowsM]TorbeTix.SalCompatibility.Windows.ISalCheckable";
				break;
			case DataType.ContextMenu:
				strType = "ContextMenu";
				break;
			case DataType.Unknown:
				strType = "Unknown Control";
				break;
			case DataType.MonthCalendar:
				strType = "SalMonthCalendar";
				break;
			case DataType.DateTimePicker:
				strType = "SalDateTimePicker";
				break;
			case DataType.NumericUpDown:
				strType = "SalNumericUpDown";
				break;
			case DataType.SplitterForm:
				strType = "SalSplitterForm";
				break;
			case DataType.Splitter:
				strType = "Splitter";
				break;
			case DataType.ActiveX:
				strType = "ActiveX";
				break;
			case DataType.Line:
				strType = "SalLine";
				break;
			case DataType.Context:
				strType = "class [SalSystem3]TorbeTix.SalCompatibility.SalSystem.SalContext";
				break;
			case DataType.Session:
				strType = "SalConnection";
				break;
			case DataType.VisDropDownListBox:
				strType = "SalVisDropDownListBox";
				break;
			case DataType.Graph:
				strType = "SalGraph";
				break;
			case DataType.QuickReport:
				strType = "SalQuickReport";
				break;
			case DataType.VisDropDownTreeView:
				strType = "SalVisDropDownTreeView";
				break;
			case DataType.Menu:
				strType = "Menu";
				break;
			case DataType.DirListBox:
				strType = "SalDirListBox";
				break;
			case DataType.DirTreeListBox:
				strType = "SalDirTreeListBox";
				break;
			case DataType.DriveListBox:
				strType = "SalDriveListBox";
				break;
			case DataType.DriveComboBox:
				strType = "SalDriveComboBox";
				break;
			case DataType.Messageable:
				strType = "class [SalWindowsM]TorbeTix.SalCompatibility.Windows.IMessageable";
				break;
			default:
				strType = "UNK";
				break;
		}
		// Arrays of Long, LongChar, Decimal, DecimalChar or Boolean use the SalNumericArray`1
		// generic; Object arrays use strBaseClass as element name and ignore the class name chosen
		// above; every other array uses SalArray`1 around the element name. Number arrays
		// therefore take the SalArray`1 form even though Number and Decimal share an element name.
		// The `1 is IL notation for a generic type with one type parameter.
		if ((DataType.Array & eDataType) == DataType.Array) 
		{
	    	if (eValue == DataType.Long 
				|| eValue == DataType.LongChar	
				|| eValue == DataType.Decimal	
				|| eValue == DataType.DecimalChar	
				|| eValue == DataType.Boolean) 
			{
				strType = "class [SalSystem3]TorbeTix.SalCompatibility.SalSystem.SalNumericArray`1<" + strType + ">";
	    	}
	    	else if (eValue == DataType.Object) 
			{
				strType = "class [SalSystem3]TorbeTix.SalCompatibility.SalSystem.SalArray`1<" + strBaseClass + ">";
	    	}
	    	else 
			{
				strType = "class [SalSystem3]TorbeTix.SalCompatibility.SalSystem.SalArray`1<" + strType + ">";
	    	}
	    }
	    
	    return strType;
	}


    /// <summary>
    /// Exact match on DateTime or Date; unlike the predicates above it makes no descendant check
    /// through DataTypeUtils.
    /// </summary>
    public static bool TypeIsDate(DataType eDataType) 
	{
		switch (eDataType) {
			case DataType.DateTime:
			case DataType.Date:
				return true;
		}
		return false;
	}

    public static bool TypeIsObject(DataType eDataType) 
	{
		return DataTypeUtils.IsDescendantOf(eDataType, DataType.Object);
	}

    /// <summary>
    /// Gives the long display name for eight control types and an empty string for every other
    /// value. Each of the eight names maps back to the same member through DatatypeToEnum; for
    /// example ChildGrid gives "Child Table", which DatatypeToEnum turns into ChildGrid again.
    /// </summary>
    public static string EnumToDatatype(DataType itemType) 
	{
	    switch (itemType) 
		{
	    case DataType.BackgroundText:
		return "Background Text";
	    case DataType.DataField:
		return "Data Field";
	    case DataType.PushButton:
		return "Pushbutton";
	    case DataType.RadioButton:
		return "Radio Button";
	    case DataType.ComboBox:
		return "Combo Box";
	    case DataType.ListBox:
		return "List Box";
	    case DataType.Frame:
		return "Frame";
	    case DataType.ChildGrid:
		return "Child Table";
	    default:
		return "";
		}
	}
	#endregion



}
}
