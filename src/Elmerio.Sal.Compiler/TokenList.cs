using System;
using System.Collections;

namespace Elmerio.Sal.Compiler
{
	/// <summary> Simple "synonym" for a Microsoft Collection.
	/// </summary>
	public class TokenList : System.Collections.CollectionBase
	{
		/// <summary> Add a token to the TokenList.
		/// </summary>
		/// <param name="aToken"></param>
        public void Add(Token aToken)
		{
			// Remember the Add for Collections is unusual. You always specify the object.
			List.Add(aToken);
		}

        public void Remove(int index)
        {
            // Check to see if there is a token at the supplied index.
            if (index > Count - 1 || index < 0) {
                // Any index outside 0 to Count-1, including every index on an empty list, throws
                // IndexOutOfRangeException here before RemoveAt is reached.
                throw new System.IndexOutOfRangeException();
            }
            else {
                List.RemoveAt(index);
            }
        }

        public Token Item(int index) 
        {
            // No range check here, so a bad index raises the list's own exception.
            return (Token)List[index];
        }	
    }
}
