/*
 * Parses an XPath function call such as concat('a', $b) into a node whose children are the
 * argument expressions, and evaluates that node against a context node. CreateNode checks the
 * name, the optional prefix and the surrounding parentheses. It then splits the argument text at
 * top-level commas and builds each argument through TElOrExprNode.CreateNode, returning null for
 * the whole call if any argument fails. GetResultLocal picks the function by LocalPart, evaluates
 * the children it needs, and reports the result through iType plus the matching output. Unknown
 * names go to the XPath object's FOnCustomFunction handler when one is set.
 */
using System;
using System.Collections;
using System.Runtime.InteropServices;
using SBXMLCore;

namespace SBXMLPath
{
	// TElFunctionCallNode
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	[ComVisible(true)]
    public class TElFunctionCallNode : TElXPathNode
	{

		/// <summary>
		/// Prefix is empty for an unprefixed call. LocalPart is the function name that
		/// GetResultLocal dispatches on; Prefix is not consulted there.
		/// </summary>
		String           Prefix;
		String		   LocalPart;


		/// <summary>
		/// Only the node type is set here; CreateNode fills Prefix, LocalPart and the argument
		/// children.
		/// </summary>
		public TElFunctionCallNode(TElXPath XPath) : base(XPath)
		{
            m_iNodeType = NODE_FUNCTIONCALL;
		}

		/// <summary>
		/// Returns null whenever sQuery is not a whole call. The text must end at the closing
		/// parenthesis, e.g. "count(x)" or "fn:f(1)".
		/// </summary>
		public static TElXPathNode CreateNode(String sQuery, TElXPath XPath)
		{
			TElXPathNode retVal = null;

			// GetNCName returns the leading name and moves sQuery past it, so sQuery now starts
			// with whatever follows the name.
			String sLocalPart = GetNCName(sQuery, ref sQuery);
			if (sLocalPart.Length == 0)
				return retVal;

			String sPrefix = null;

			// A bare name with nothing after it is not a call.
			if (sQuery.Length == 0)
				return retVal;

			// A colon right after the first name makes that name the prefix, and the function's
			// own name is read next.
			if (sQuery[0] == COLON_ELSYMBOL)
			{

				// Both a second name and some text after it are required, so "fn:" or "fn:f" is
				// rejected.
				sPrefix = GetNCName(sQuery.Substring(1), ref sQuery);
				if ((sPrefix.Length == 0) || (sQuery.Length == 0))
					return retVal;

			}
			else
				if ((sLocalPart == "comment")||(sLocalPart == "text")
					||(sLocalPart == "processing-instruction")
					||(sLocalPart == "node"))
					return retVal;

			// Only the first and last characters are checked: the rest must open with "(" and
			// close with ")".
			if ((sQuery[0] != LEFT_BRACKET)||(sQuery[sQuery.Length - 1] != RIGHT_BRACKET))
				return retVal;

			retVal = new TElFunctionCallNode(XPath);

			// With a prefix, the first name read (held in sLocalPart) is the prefix and the second
			// (held in sPrefix) is the function name, hence the crossed assignment. For example,
			// "fn:count(x)" gives Prefix "fn" and LocalPart "count".
			if (sPrefix != null)
			{
				(retVal as TElFunctionCallNode).Prefix = sLocalPart;
				(retVal as TElFunctionCallNode).LocalPart = sPrefix;
			}
			else
			{
				(retVal as TElFunctionCallNode).Prefix = "";
				(retVal as TElFunctionCallNode).LocalPart = sLocalPart;
			}

			// Drops the outer parentheses and the surrounding spaces, leaving only the argument
			// text.
			sQuery = CutSpaceHead(CutSpaceTail(sQuery.Substring(1, sQuery.Length - 2)));
			// An empty argument list, as in last() or true(), gives a node with no children.
			if (sQuery.Length == 0)
				return retVal;

			// Both i and k are 1-based: i scans the characters, so sQuery[i - 1] is the character
			// at i, and k marks where the current argument starts.
			int i = 1;
			int k = 1;
			// Each holds the position of an open quote, or -1. While one is open, every character
			// except its matching closer is ignored, so commas and brackets inside string literals
			// never count.
			int iCurrentApostrofeOpen = -1;
			int iCurrentQuoteOpen = -1;

			// These track the nesting depth of [ ] and ( ). A comma splits arguments only when
			// both depths are zero, so the commas inside a nested call such as f(a, g(b, c)) stay
			// within their argument.
			int iSqCounter = 0;
			int iRdCounter = 0;

			TElXPathNode XPathNode;
			String sParam;

			while (i <= sQuery.Length)
			{

				if (iCurrentApostrofeOpen != -1)
				{
					if (sQuery[i - 1] == APOSTROFE)
						iCurrentApostrofeOpen = -1;
				}
				else
					if (iCurrentQuoteOpen != -1)
					{
						if (sQuery[i - 1] == QUOTE)
							iCurrentQuoteOpen = -1;
					}
					else
					{
						switch (sQuery[i - 1])
						{
							case APOSTROFE:
								iCurrentApostrofeOpen = i;
								break;

							case QUOTE:
								iCurrentQuoteOpen = i;
								break;

							case LEFT_BRACKET:
								iRdCounter++;
								break;

							case RIGHT_BRACKET:
								iRdCounter--;
								break;

							case LEFT_SQBRACKET:
								iSqCounter++;
								break;

							case RIGHT_SQBRACKET:
								iSqCounter--;
								break;

							case COMMA:
								// A comma as the very last character would leave an empty final
								// argument, so the whole call is rejected.
								if (i == sQuery.Length)
								{
									DestroyNode(retVal);
									retVal = null;
									return retVal;
								}
								else
									if (iRdCounter == 0 && iSqCounter == 0)
									{
										// The argument runs from k up to the character before the
										// comma; Substring takes a 0-based start, hence k - 1.
										// Tracing "1, 'a,b'": the comma at i = 2 gives
										// Substring(0, 1) = "1" and k becomes 3. The comma at i =
										// 6 lies inside the apostrophes and is skipped.
										sParam = CutSpaceHead(CutSpaceTail(sQuery.Substring(k - 1, i - k)));
										XPathNode = TElOrExprNode.CreateNode(sParam, XPath);

										// An argument that does not parse invalidates the call:
										// the partially built node goes to DestroyNode and null is
										// returned.
										if (XPathNode == null)
										{
											DestroyNode(retVal);
											retVal = null;
											return retVal;
										}
										else
											retVal.m_listChields.Add(XPathNode);
										
										// The next argument begins right after the comma.
										k = i + 1;
									}

								break;

						}

					}

				i++;
			}

			// After the loop i equals sQuery.Length + 1, so this takes everything from position k
			// to the end as the last argument. Unlike the pieces split at commas, this one is not
			// trimmed here.
			sParam = __Global.ElCopy(sQuery, k, i - k);

			if (sParam.Length > 0)
				XPathNode = TElOrExprNode.CreateNode(sParam, XPath);
			else
				XPathNode = null;

			// An empty last piece, or one that does not parse, rejects the whole call.
			if (XPathNode == null)
			{
				DestroyNode(retVal);
				retVal = null;
				return retVal;
			}
			else
				retVal.m_listChields.Add(XPathNode);


			return retVal;
		}


		/// <summary>
		/// All four outputs are reset first, and each branch sets iType to FINFO_NUMBER,
		/// FINFO_STRING, FINFO_BOOLEAN or FINFO_NODESET before filling the matching output. With
		/// the wrong number of arguments most branches return a value flagged NaN. id, local-name,
		/// namespace-uri and name instead leave their output null.
		/// </summary>
		public void GetResultLocal(TElXMLDOMNode Context,
								   ArrayList InList, ref int iType,
								   ref ArrayList List, ref TElBoolean bBoolean,
								   ref TElNumber nNumber, ref TElString sString)
		{
			List = null;
			bBoolean = null;
			nNumber = null;
			sString = null;

			// Only the local part selects the function, so a prefixed call such as x:count(...)
			// runs count.
			String sFunctionName = LocalPart;

			ArrayList NewInList;
			ArrayList NewList = null;
			int new_iType = 0;
			TElNumber new_nNumber = null;
			TElBoolean new_bBoolean = null;
			TElString new_sString = null;

			if (sFunctionName == "last")
			{
                iType = FINFO_NUMBER;
	            // last() is the size of the incoming context list, measured with the same
	            // count_func that count() uses.
	            nNumber = count_func(InList);
			}
			else
				if (sFunctionName == "position")
				{
					iType = FINFO_NUMBER;
					nNumber = position_func(Context, InList);
				}
				else
					if (sFunctionName == "count")
					{
                        iType = FINFO_NUMBER;
                        // The single argument is evaluated as a node set with Context as its only
                        // starting node, and the nodes are counted. Any other number of arguments
                        // gives NaN.
                        if (m_listChields.Count == 1)
						{
						    NewInList = new ArrayList();
						    NewInList.Add(Context);
							NewList = (m_listChields[0] as TElXPathNode).GetResultList(NewInList);
							nNumber = count_func(NewList);
						}
						else
						{
							nNumber = new TElNumber();
							nNumber.m_bIsNaN = true;
						}
					}
					else
						if (sFunctionName == "id")
						{
							iType = FINFO_NODESET;
							// Exactly one argument is required; otherwise List stays null while
							// iType already says node set.
							if (m_listChields.Count == 1)
							{
								NewInList = new ArrayList();
								NewInList.Add(Context);
							    (m_listChields[0] as TElXPathNode).GetResult(Context, NewInList, ref new_iType, ref NewList, ref  new_bBoolean, ref  new_nNumber, ref  new_sString);
								// Chooses the id_func overload that matches the argument's result
								// type. A result of any other type leaves List null.
								if (new_iType == FINFO_NODESET)
									List = id_func(Context, NewList);
								else
								if (new_iType == FINFO_BOOLEAN)
									List = id_func(Context, new_bBoolean);
								else
									if (new_iType == FINFO_NUMBER)
										List = id_func(Context, new_nNumber);
									else
										if (new_iType == FINFO_STRING)
											List = id_func(Context, new_sString);
							}

						}
						else
							if (sFunctionName == "local-name")
							{
								iType = FINFO_STRING;
								// With no argument only the context node is passed; with one, the
								// node set the argument selects from Context. Two or more
								// arguments leave sString null.
								if (m_listChields.Count == 0)
								{
								    NewInList = new ArrayList();
								    NewInList.Add(Context);
									sString = local_name_func(Context, NewInList);
								}
								else
									if (m_listChields.Count == 1)
									{
									    NewInList = new ArrayList();
									    NewInList.Add(Context);
										NewList = (m_listChields[0] as TElXPathNode).GetResultList(NewInList);
										sString = local_name_func(Context, NewList);
									}

							}
							else
								if (sFunctionName == "namespace-uri")
								{
									iType = FINFO_STRING;
									// Same argument handling as local-name: context node alone, or
									// the argument's node set.
									if (m_listChields.Count == 0)
									{
										NewInList = new ArrayList();
										NewInList.Add(Context);
										sString = namespace_uri_func(Context, NewInList);
									}
									else
										if (m_listChields.Count == 1)
										{
											NewInList = new ArrayList();
											NewInList.Add(Context);
											NewList = (m_listChields[0] as TElXPathNode).GetResultList(NewInList);
											sString = namespace_uri_func(Context, NewList);
										}
								}
								else
									if (sFunctionName == "name")
									{
										iType = FINFO_STRING;
										// Same argument handling as local-name and namespace-uri.
										if (m_listChields.Count == 0)
										{
											NewInList = new ArrayList();
											NewInList.Add(Context);
											sString = name_func(Context, NewInList);
										}
										else
											if (m_listChields.Count == 1)
											{
												NewInList = new ArrayList();
												NewInList.Add(Context);
												NewList = (m_listChields[0] as TElXPathNode).GetResultList(NewInList);
												sString = name_func(Context, NewList);
											}

									}
									else
										if (sFunctionName =="string")
										{
											iType = FINFO_STRING;
											// Only the first argument is used; without one, the
											// context node is converted.
											if (m_listChields.Count > 0)
											{
												NewInList = new ArrayList();
												NewInList.Add(Context);
												(m_listChields[0] as TElXPathNode).GetResult(Context, NewInList, ref new_iType, ref NewList, ref new_bBoolean, ref new_nNumber, ref new_sString);

												// Node sets, booleans and numbers convert through
												// string_func. A string result is copied into a new
												// object that starts as NaN, so a null child result
												// yields a NaN string.
												if (new_iType == FINFO_NODESET)
													sString = string_func(NewList);
												else
													if (new_iType == FINFO_BOOLEAN)
														sString = string_func(new_bBoolean);
													else
														if (new_iType == FINFO_NUMBER)
															sString = string_func(new_nNumber);
														else
															if (new_iType == FINFO_STRING)
															{
																sString = new TElString();
																sString.m_bIsNaN = true;
																if (new_sString != null)
																{
															    	sString.m_sValue = new_sString.m_sValue;
															    	sString.m_bIsNaN = new_sString.m_bIsNaN;
																}
															}

											}
											else
												sString = string_func(Context);
										}
										else
											if (sFunctionName == "concat")
											{
												iType = FINFO_STRING;
												// concat needs at least two arguments. Each one is
												// evaluated as a string, null results are dropped,
												// and concat_func joins the rest; fewer than two
												// arguments give a NaN string.
												if (m_listChields.Count > 1)
												{
													NewList = new ArrayList();
													TElString sTemp;
													int iEnd = m_listChields.Count - 1;
													for (int i=0; i <= iEnd; i++)
													{
														sTemp = (m_listChields[i] as TElXPathNode).GetResultString(Context, InList);
														if (sTemp != null)
															NewList.Add((m_listChields[i] as TElXPathNode).GetResultString(Context, InList));
													}
													sString = concat_func(NewList);
												}
												else
												{
													sString = new TElString();
													sString.m_bIsNaN = true;
												}
											}
											else
												if (sFunctionName =="starts-with")
												{
													iType = FINFO_BOOLEAN;
													// Only the first two arguments are used, and fewer
													// than two give a NaN boolean.
													if (m_listChields.Count > 1)
													{
														new_sString = (m_listChields[0] as TElXPathNode).GetResultString(Context, List);
														TElString sTemp = (m_listChields[1] as TElXPathNode).GetResultString(Context, List);
														bBoolean = starts_with_func(new_sString, sTemp);
													}
													else
													{
														bBoolean = new TElBoolean();
														bBoolean.m_bIsNaN = true;
													}
												}
												else
													if (sFunctionName == "contains")
													{
														iType = FINFO_BOOLEAN;
														// Same argument handling as starts-with: the first
														// two arguments as strings, otherwise a NaN boolean.
														if (m_listChields.Count > 1)
														{
															new_sString = (m_listChields[0] as TElXPathNode).GetResultString(Context, List);
															TElString sTemp = (m_listChields[1] as TElXPathNode).GetResultString(Context, List);
															bBoolean = contains_func(new_sString, sTemp);
														}
														else
														{
															bBoolean = new TElBoolean();
															bBoolean.m_bIsNaN = true;
														}

													}
													else
														if (sFunctionName == "substring-before")
														{
															iType = FINFO_STRING;
															if (m_listChields.Count > 1)
															{
																// sString first holds the argument text and is then
																// replaced by the result.
																sString = (m_listChields[0] as TElXPathNode).GetResultString(Context, List);
																TElString sTemp = (m_listChields[1] as TElXPathNode).GetResultString(Context, List);

																sString = substring_before_func(sString, sTemp);
															}
															else
															{
																sString = new TElString();
																sString.m_bIsNaN = true;
															}
														}
														else
															if (sFunctionName == "substring-after")
															{
																iType = FINFO_STRING;
																if (m_listChields.Count > 1)
																{
																	sString = (m_listChields[0] as TElXPathNode).GetResultString(Context, List);
																	TElString sTemp = (m_listChields[1] as TElXPathNode).GetResultString(Context, List);
																	sString = substring_after_func(sString, sTemp);
																}
																else
																{
																	sString = new TElString();
																	sString.m_bIsNaN = true;
																}
															}
															else
																if (sFunctionName == "substring")
																{
																	iType = FINFO_STRING;
																	// The start position comes from the second argument.
																	// The length is taken from a third argument only
																	// when one exists, and is passed as null otherwise.
																	if (m_listChields.Count > 1)
																	{
																		sString = (m_listChields[0] as TElXPathNode).GetResultString(Context, List);
																		new_nNumber = (m_listChields[1] as TElXPathNode).GetResultNumber(Context, List);
																		TElNumber nLength = null;
																		if (m_listChields.Count > 2)
																		    nLength = (m_listChields[2] as TElXPathNode).GetResultNumber(Context, List);

																		sString = substring_func(sString, new_nNumber, nLength);
																	}
																	else
																	{
																		sString = new TElString();
																		sString.m_bIsNaN = true;
																	}
																}
																else
																	if (sFunctionName == "string-length")
																	{
																		iType = FINFO_NUMBER;
																		// Without an argument the context node's string
																		// value is measured.
																		if (m_listChields.Count > 0)
																			new_sString = (m_listChields[0] as TElXPathNode).GetResultString(Context, List);
																		else
																			new_sString = string_func(Context);
																		nNumber = string_length_func(Context, new_sString);
																	}
																	else
																		if (sFunctionName == "normalize-space")
																		{
																			iType = FINFO_STRING;
																			// As with string-length, no argument means the
																			// context node's string value.
																			if (m_listChields.Count > 0)
																				sString = (m_listChields[0] as TElXPathNode).GetResultString(Context, List);
																			else
																				sString = string_func(Context);
																			sString = normalize_space_func(Context, sString);
																		}
																		else
																			if (sFunctionName == "translate")
																			{
																				iType = FINFO_STRING;
																				// translate needs all three strings (the text, the
																				// characters to find and their replacements); fewer
																				// gives a NaN string.
																				if (m_listChields.Count > 2)
																				{
																					sString = (m_listChields[0] as TElXPathNode).GetResultString(Context, List);
																					TElString sSrc = (m_listChields[1] as TElXPathNode).GetResultString(Context, List);
																					TElString sDst = (m_listChields[2] as TElXPathNode).GetResultString(Context, List);
																					sString = translate_func(sString, sSrc, sDst);
																				}
																				else
																				{
																					sString = new TElString();
																					sString.m_bIsNaN = true;
																				}
																			}
																			else
																				if (sFunctionName == "boolean")
																				{
																					iType = FINFO_BOOLEAN;
																					if (m_listChields.Count > 0)
																					{
																						NewInList = new ArrayList();
																						NewInList.Add(Context);
																						(m_listChields[0] as TElXPathNode).GetResult(Context, NewInList, ref new_iType, ref NewList, ref new_bBoolean, ref new_nNumber, ref new_sString);

																						// Node sets, numbers and strings convert through
																						// boolean_func. A boolean result is copied into a
																						// new object that starts as NaN, so a null child
																						// result stays NaN.
																						if (new_iType == FINFO_NODESET)
																							bBoolean = boolean_func(NewList);
																						else
																							if (new_iType == FINFO_BOOLEAN)
																							{
																								bBoolean = new TElBoolean();
																								bBoolean.m_bIsNaN = true;
																								if (new_bBoolean != null)
																								{
																							    	bBoolean.m_bValue = new_bBoolean.m_bValue;
																							    	bBoolean.m_bIsNaN = new_bBoolean.m_bIsNaN;
																								}
																							}
																							else
																								if (new_iType == FINFO_NUMBER)
																									bBoolean = boolean_func(new_nNumber);
																								else
																									if (new_iType == FINFO_STRING)
																										bBoolean = boolean_func(new_sString);

																					}
																					else
																						bBoolean = boolean_func(Context);
																				}
																				else
																					if (sFunctionName == "not")
																					{
																						iType = FINFO_BOOLEAN;
																						if (m_listChields.Count > 0)
																						{
																							// The argument is evaluated as a boolean and
																							// m_bValue is flipped; m_bIsNaN is carried over
																							// unchanged.
																							bBoolean = (m_listChields[0] as TElXPathNode).GetResultBoolean(Context, InList);
																							bBoolean.m_bValue = !bBoolean.m_bValue;
																						}
																						else
																						{
																							bBoolean = new TElBoolean();
																							bBoolean.m_bIsNaN = true;
																						}

																					}
																					else
																						if (sFunctionName == "true")
																						{
																							iType = FINFO_BOOLEAN;
																							bBoolean = true_func();
																						}
																						else
																							if (sFunctionName == "false")
																							{
																								iType = FINFO_BOOLEAN;
																								bBoolean = false_func();
																							}
																							else
																								if (sFunctionName == "lang")
																								{
																									iType = FINFO_BOOLEAN;
																									// The first argument's string is tested against
																									// Context by lang_func.
																									if (m_listChields.Count > 0)
																									{
																										new_sString = (m_listChields[0] as TElXPathNode).GetResultString(Context, List);
																										bBoolean = lang_func(Context, new_sString);
																									}
																									else
																									{
																										bBoolean = new TElBoolean();
																										bBoolean.m_bIsNaN = true;
																									}
																								}
																								else
																									if (sFunctionName == "number")
																									{
																										iType = FINFO_NUMBER;
																										if (m_listChields.Count > 0)
																										{
																											NewInList = new ArrayList();
																											NewInList.Add(Context);
																											(m_listChields[0] as TElXPathNode).GetResult(Context, NewInList, ref new_iType, ref NewList, ref new_bBoolean, ref new_nNumber, ref new_sString);

																											// Node sets, booleans and strings convert through
																											// number_func. A number result is copied field by
																											// field into a new object that starts as NaN, so a
																											// null child result stays NaN.
																											if (new_iType == FINFO_NODESET)
																												nNumber = number_func(NewList);
																											else
																												if (new_iType == FINFO_BOOLEAN)
																													nNumber = number_func(new_bBoolean);
																												else
																													if (new_iType == FINFO_NUMBER)
																													{
																														nNumber = new TElNumber();
																														nNumber.m_bIsNaN = true;
																														if (new_nNumber != null)
																														{
																													    	nNumber.m_sInt = new_nNumber.m_sInt;
																													    	nNumber.m_sFraction = new_nNumber.m_sFraction;
																													    	nNumber.m_bIsNegatif = new_nNumber.m_bIsNegatif;
																													    	nNumber.m_bIsNaN = new_nNumber.m_bIsNaN;
																														}
																													}
																													else
																														if (new_iType == FINFO_STRING)
																															nNumber = number_func(new_sString);
																										}
																										else
																											nNumber = number_func(Context);
																									}
																									else
																										if (sFunctionName == "sum")
																										{
																											iType = FINFO_NUMBER;
																											if (m_listChields.Count > 0)
																											{
																												// The argument's node set, evaluated with Context as
																												// the only starting node, goes to sum_func.
																												NewInList = new ArrayList();
																												NewInList.Add(Context);
																												NewList = (m_listChields[0] as TElXPathNode).GetResultList(NewInList);
																												nNumber = sum_func(NewList);
																											}
																											else
																											{
																												nNumber = new TElNumber();
																												nNumber.m_bIsNaN = true;
																											}
																										}
																										else
																											if (sFunctionName == "floor")
																											{
																												iType = FINFO_NUMBER;
																												// The argument is evaluated as a number and rounded
																												// down by floor_func; with no argument the result is
																												// NaN.
																												if (m_listChields.Count > 0)
																												{
																													nNumber = (m_listChields[0] as TElXPathNode).GetResultNumber(Context, List);
																													nNumber = floor_func(nNumber);
																												}
																												else
																												{
																													nNumber = new TElNumber();
																													nNumber.m_bIsNaN = true;
																												}
																											}
																											else
																												if (sFunctionName == "ceiling")
																												{
																													iType = FINFO_NUMBER;
																													// Same pattern as floor, through ceiling_func.
																													if (m_listChields.Count > 0)
																													{
																														nNumber = (m_listChields[0] as TElXPathNode).GetResultNumber(Context, List);
																														nNumber = ceiling_func(nNumber);
																													}
																													else
																													{
																														nNumber = new TElNumber();
																														nNumber.m_bIsNaN = true;
																													}
																												}
																												else
																													if (sFunctionName == "round")
																													{
																														iType = FINFO_NUMBER;
																														// Same pattern as floor, through round_func.
																														if (m_listChields.Count > 0)
																														{
																															nNumber = (m_listChields[0] as TElXPathNode).GetResultNumber(Context, List);
																															nNumber = round_func(nNumber);
																														}
																														else
																														{
																															nNumber = new TElNumber();
																															nNumber.m_bIsNaN = true;
																														}
																													}
																													else
																														if (m_XPath.FOnCustomFunction != null)
																														{
																														    iType = FINFO_NODESET;
																														    m_XPath.FOnCustomFunction(this, sFunctionName, ref List);
																														}
		}



	}

}
