/*
 * Reads and edits a configuration tree kept in an XmlDocument. Root, section, key and reserved
 * elements carry their settings as attributes, and a key's value is its first text or CDATA child.
 * The helpers keep no state of their own: everything goes through GetNodeAttribute and
 * SetNodeAttribute. The enabled, read-only, lock, registry, encryption and merge settings are bits
 * packed into one decimal flags attribute, which each setter reads, changes and writes back
 * through SetNodeFlags. SetKeyValue encrypts values when the encrypted bit is set, and GetKeyValue
 * masks them or maps them to display text. The Add, Move and Validate methods place nodes among
 * their siblings and check names and numeric limits.
 */
using System;
using System.Windows.Forms;
using System.Xml;
using System.Text;

namespace XmlConfigurationDocument
{
	#region XmlConfigNode
	/// <summary>
	/// Declared abstract and holding only static members, so it can't be instantiated; every method
	/// takes the element it works on as a parameter.
	/// </summary>
	public abstract class XmlConfigNode
	{
        //------------------------------------------------------------
		#region Data Members
		private const string ENCRYPTION_PASSWORD = "ENCRYPTION_PASSWORD_PLACEHOLDER";
        #endregion
        //------------------------------------------------------------
		#region New Node Manipulation Functions
		public static bool IsSectionNode(XmlNode xNode)
		{
			// Only elements qualify, so text, whitespace and comment nodes met while walking a
			// child list drop out before the name comparison.
			if(xNode.NodeType != XmlNodeType.Element)
				return false;
			return (xNode.Name == XmlConfigNodeTypes.SECTION);
		}
		public static bool IsKeyNode(XmlNode xNode)
		{
			if(xNode.NodeType != XmlNodeType.Element)
				return false;
			return (xNode.Name == XmlConfigNodeTypes.KEY);
		}
		public static bool IsRootNode(XmlNode xNode)
		{
			if(xNode.NodeType != XmlNodeType.Element)
				return false;
			return (xNode.Name == XmlConfigNodeTypes.ROOT);
		}
		public static bool IsReservedNode(XmlNode xNode)
		{
			if(xNode.NodeType != XmlNodeType.Element)
				return false;
			return (xNode.Name == XmlConfigNodeTypes.RESERVED);
		}
        //------------------------------------------------------------
		public static string GetNodeAttribute(XmlElement xNode, String attribName )
		{
			// Both a missing attribute and an element with no attributes give "" rather than null,
			// so callers test for "" and can't tell an absent attribute from an empty one.
			if (xNode.Attributes != null && xNode.Attributes.Count > 0)
			{
				XmlAttribute a = xNode.Attributes[attribName];
				if (a != null)
					return a.Value;
			}
			return "";
		}
		//------------------------------------------------------------
		public static bool SetNodeAttribute(XmlElement xNode, String attribName, String attribValue)
		{
			XmlAttribute a = null;
			if (xNode.Attributes.Count > 0)
				a = xNode.Attributes[attribName];
			if (a == null)
			{
				// The attribute is created through the element's own document, because an
				// XmlAttribute can only be attached to nodes of the document that made it.
				a = xNode.OwnerDocument.CreateAttribute(attribName);
				a.Value = attribValue;
				xNode.Attributes.Prepend(a);
			}
			else
			{
				// Returns false when the value is already equal, so true always means the document
				// was modified.
				if (a.Value == attribValue)
					return false;
				a.Value = attribValue;
			}
			return true;
		}
		//------------------------------------------------------------
		public static bool RemoveNodeAttribute(XmlElement xNode, String attribName)
		{
			// True only when an attribute by that name existed and was removed.
			if (xNode.Attributes.Count > 0)
			{
				XmlAttribute a = xNode.Attributes[attribName];
				if (a != null)
				{
					xNode.Attributes.Remove(a);
					return true;
				}
			}
			return false;
		}

        //------------------------------------------------------------
        #region Support Attributes
        public static String GetNodeName(XmlElement xNode)
        {
            return GetNodeAttribute(xNode, XmlConfigAttrib.NAME);
        }
        //------------------------------------------------------------
        public static bool SetNodeName(XmlElement xNode, String newName)
        {
            return SetNodeAttribute(xNode, XmlConfigAttrib.NAME, newName);
        }
        //------------------------------------------------------------
        public static String GetNodeDescription(XmlElement xNode)
        {
            return GetNodeAttribute(xNode, XmlConfigAttrib.DESC);
        }
        //------------------------------------------------------------
        public static bool SetNodeDescription(XmlElement xNode, String newDescription)
        {
            return SetNodeAttribute(xNode, XmlConfigAttrib.DESC, newDescription);
        }
        //------------------------------------------------------------
        public static String GetNodeMin(XmlElement xNode)
        {
            // Trimmed so that padding doesn't count as a limit; an absent attribute yields "",
            // which ValidateKeyValue treats as no lower bound.
            String attrVal = GetNodeAttribute(xNode, XmlConfigAttrib.MIN);
            return attrVal.Trim();
        }
        //------------------------------------------------------------
        public static bool SetNodeMin(XmlElement xNode, String newMin)
        {
            return SetNodeAttribute(xNode, XmlConfigAttrib.MIN, newMin);
        }
        //------------------------------------------------------------
        public static String GetNodeMax(XmlElement xNode)
        {
            String attrVal = GetNodeAttribute(xNode, XmlConfigAttrib.MAX);
            return attrVal.Trim();
        }
        //------------------------------------------------------------
        public static bool SetNodeMax(XmlElement xNode, String newMax)
        {
            return SetNodeAttribute(xNode, XmlConfigAttrib.MAX, newMax);
        }
        #endregion
        //------------------------------------------------------------
        #region Node Flags Functions
        internal static XmlConfigNodeFlags GetNodeFlags(XmlElement xNode)
        {
			// The attribute holds the flag bits as a decimal integer. int.Parse throws on
			// non-numeric text, so a malformed flags attribute makes every flag query on that
			// element throw.
			String flags = GetNodeAttribute(xNode, XmlConfigAttrib.FLAGS);
            if (flags == "")
                return XmlConfigNodeFlags.NONE;
			return (XmlConfigNodeFlags)int.Parse(flags);
        }
        //------------------------------------------------------------
        public static bool SetNodeFlags(XmlElement xNode, XmlConfigNodeFlags xFlags)
        {
            // A zero flag set deletes the attribute instead of writing "0", and GetNodeFlags later
            // reads the missing attribute back as NONE. Both branches return true even when
            // nothing changed.
            if (xFlags == XmlConfigNodeFlags.NONE)
            {
                RemoveNodeAttribute(xNode, XmlConfigAttrib.FLAGS);
                return true;
            }
            else
            {
                SetNodeAttribute(xNode, XmlConfigAttrib.FLAGS, ((int)xFlags).ToString());
                return true;
            }
        }
        #endregion
        //------------------------------------------------------------
        #region Node ID, Group, List
        public static String GetNodeID(XmlElement xNode)
        {
            return GetNodeAttribute(xNode, XmlConfigAttrib.ID);
        }
        //------------------------------------------------------------
        public static bool SetNodeID(XmlElement xNode, String newID)
        {
            return SetNodeAttribute(xNode, XmlConfigAttrib.ID, newID);
        }
        //------------------------------------------------------------
        public static String GetNodeGroup(XmlElement xNode)
        {
            return GetNodeAttribute(xNode, XmlConfigAttrib.GROUP);
        }
        //------------------------------------------------------------
        public static bool SetNodeGroup(XmlElement xNode, String newGroup)
        {
            return SetNodeAttribute(xNode, XmlConfigAttrib.GROUP, newGroup);
        }
        //------------------------------------------------------------
        public static String[] GetNodeList(XmlElement xNode)
        {
            String list = GetNodeAttribute(xNode, XmlConfigAttrib.LIST);
            // Two passes over the split pieces: the first counts the non-blank ones to size the
            // array, the second copies them trimmed. For example, " a, ,b," splits into four
            // pieces and yields {"a","b"}, and a missing attribute gives an empty array.
            String[] temp = list.Split(',');
            int nElements = 0;
            foreach (String s in temp)
                if (s.Trim() != "")
                    nElements++;
            String[] result = new String[nElements];
            nElements = 0;
            foreach (String s in temp)
                if (s.Trim() != "")
                {
                    result[nElements] = s.Trim();
                    nElements++;
                }
            return result;
        }
        //------------------------------------------------------------
        public static bool SetNodeList(XmlElement xNode, String[] list)
        {
            String[] temp = GetNodeList(xNode);
            // An empty array deletes the attribute, and the result is then true only if there was
            // one to remove.
            if (list.GetLength(0) == 0)
            {
                return RemoveNodeAttribute(xNode, XmlConfigAttrib.LIST);
            }
            else
            {
                // Entries after the first are trimmed and blank ones are dropped; the first entry
                // is used as it stands. SetNodeAttribute's result reports whether the stored text
                // changed.
                String newList = list[0];
                for (int i = 1; i < list.GetLength(0); i++)
                {
                    if(list[i].Trim() != "")
                        newList += "," + list[i].Trim();
                }
                return SetNodeAttribute(xNode, XmlConfigAttrib.LIST, newList);
            }
        }
        #endregion
        //------------------------------------------------------------
        #region Node Type Manipulation Functions
        //============================================================
        // Node Enable/Disable Functions
        public static bool IsNodeEnabled(XmlElement xElem)
        {
			XmlConfigNodeFlags xFlags = GetNodeFlags(xElem);
			// A node is enabled unless its DISABLED bit is set, so an element without a flags
			// attribute counts as enabled.
			return ((xFlags & XmlConfigNodeFlags.DISABLED) == 0);
        }
        //------------------------------------------------------------
        public static bool EnableNode(XmlElement xNode)
        {
			XmlConfigNodeFlags xFlags = GetNodeFlags(xNode);
            // Returns true only when the DISABLED bit was set and has now been cleared; the other
            // flag bits are written back unchanged.
            if ((xFlags & XmlConfigNodeFlags.DISABLED) != 0)
            {
                xFlags &= ~XmlConfigNodeFlags.DISABLED;
                SetNodeFlags(xNode, xFlags);
                return true;
            }
			return false;			
        }
        //------------------------------------------------------------
        public static bool DisableNode(XmlElement xNode)
        {
			XmlConfigNodeFlags xFlags = GetNodeFlags(xNode);
            // Already disabled returns false without writing; otherwise DISABLED is OR-ed into the
            // existing bits.
            if ((xFlags & XmlConfigNodeFlags.DISABLED) != 0)
                return false;
            else
            {
                xFlags |= XmlConfigNodeFlags.DISABLED;
                SetNodeFlags(xNode, xFlags);
				return true;			
            }
        }
        //============================================================
        #region Node Registry Entry
        public static bool IsNodeRegEntry(XmlElement xNode)
        {
            // Any node with the REGENTRYTOP or REGENTRYHKEY bit counts as a registry entry here,
            // whichever of the more specific tests below it matches.
            return (GetNodeFlags(xNode) & (XmlConfigNodeFlags.REGENTRYTOP | XmlConfigNodeFlags.REGENTRYHKEY)) != 0;
        }
        //------------------------------------------------------------
        public static bool IsNodeRegEntryTop(XmlElement xNode)
        {
			XmlConfigNodeFlags infoFlags = GetNodeFlags(xNode);
			// Compares the whole REGENTRYMASK field rather than one bit, so the node passes only
			// when its masked bits equal REGENTRYTOP exactly.
			return (infoFlags & XmlConfigNodeFlags.REGENTRYMASK) == XmlConfigNodeFlags.REGENTRYTOP;
        }
        //------------------------------------------------------------
        public static bool IsNodeRegEntryHKey(XmlElement xNode)
        {
			XmlConfigNodeFlags infoFlags = GetNodeFlags(xNode);
			return (infoFlags & XmlConfigNodeFlags.REGENTRYMASK) == XmlConfigNodeFlags.REGENTRYHKEY;
        }
        //------------------------------------------------------------
        public static bool IsNodeRegEntryNonUser(XmlElement xNode)
        {
            // True when the masked registry bits equal exactly REGENTRYTOP or exactly
            // REGENTRYHKEY.
            return IsNodeRegEntryTop(xNode) || IsNodeRegEntryHKey(xNode);
        }
        //------------------------------------------------------------
        public static bool IsNodeRegEntryUser(XmlElement xNode)
        {
			XmlConfigNodeFlags infoFlags = GetNodeFlags(xNode);
            // A user entry is one whose masked registry bits equal the full mask.
            return (infoFlags & XmlConfigNodeFlags.REGENTRYMASK) == XmlConfigNodeFlags.REGENTRYMASK;
        }
        //------------------------------------------------------------
        public static bool SetNodeRegEntry(XmlElement xNode, XmlConfigNodeRegFlags fRegEntryFlag)
        {
            // REGENTRYTOP is accepted only on the document element; on any other node this throws
            // before the flags are read.
            if (fRegEntryFlag == XmlConfigNodeRegFlags.REGENTRYTOP)
                if (xNode != xNode.OwnerDocument.DocumentElement)
                    throw new Exception("REGENTRYTOP can only be applied to root element");
			XmlConfigNodeFlags infoFlags = GetNodeFlags(xNode);
			XmlConfigNodeFlags currentRegBits = infoFlags & XmlConfigNodeFlags.REGENTRYMASK;
            // Asking for the value already held returns false without rewriting the attribute.
            if (currentRegBits == (XmlConfigNodeFlags)fRegEntryFlag)
                return false;
            // Both registry bits are cleared before the new value is OR-ed in, so switching from
            // top to HKEY replaces the setting instead of leaving both bits set.
            infoFlags &= ~(XmlConfigNodeFlags.REGENTRYTOP | XmlConfigNodeFlags.REGENTRYHKEY);
            infoFlags |= (XmlConfigNodeFlags)fRegEntryFlag;
            SetNodeFlags(xNode, infoFlags);
			return true;			
        }
        #endregion
        //============================================================
        #region Encryption
        public static bool IsNodeEncrypted(XmlElement xElem)
        {
			XmlConfigNodeFlags xFlags = GetNodeFlags(xElem);
			return ((xFlags & XmlConfigNodeFlags.ENCRYPTED) != 0);
        }
        //------------------------------------------------------------
        public static bool EncryptNode(XmlElement xElem)
        {
            // Only key elements hold values, so any other node returns false and is left
            // untouched.
            if (!IsKeyNode(xElem))
                return false;
			XmlConfigNodeFlags xFlags = GetNodeFlags(xElem);
            if ((xFlags & XmlConfigNodeFlags.ENCRYPTED) != 0)
                return false;
            // The clear text is read before the flag is set, and the flag is set before
            // SetKeyValue runs. SetKeyValue decides whether to encrypt by testing this flag, so
            // swapping these steps would store the value as clear text.
            String clearText = GetKeyValueRaw(xElem);
            xFlags |= XmlConfigNodeFlags.ENCRYPTED;
            SetNodeFlags(xElem, xFlags);
            SetKeyValue(xElem, clearText);
            return true;
        }
        //------------------------------------------------------------
        public static bool DecryptNode(XmlElement xElem)
        {
            if (!IsKeyNode(xElem))
                return false;
			XmlConfigNodeFlags xFlags = GetNodeFlags(xElem);
            if((xFlags & XmlConfigNodeFlags.ENCRYPTED) == 0)
                return false;
            // The flag is cleared first, so SetKeyValue then stores "" as plain text. The stored
            // ciphertext is dropped rather than turned back into clear text, and the key ends up
            // empty.
            xFlags &= ~XmlConfigNodeFlags.ENCRYPTED;
            SetNodeFlags(xElem,xFlags);
            SetKeyValue(xElem, "");
            return true;
        }
        #endregion
        //============================================================
        #region Read Only Functions
        public static bool IsNodeReadOnly(XmlElement xElem)
        {
			XmlConfigNodeFlags xFlags = GetNodeFlags(xElem);
			return ((xFlags & XmlConfigNodeFlags.READONLY) != 0);
        }
        //------------------------------------------------------------
        public static bool SetNodeReadOnly(XmlElement xElem)
        {
			XmlConfigNodeFlags xFlags = GetNodeFlags(xElem);
            // Returns false when the node is already read-only, so true means the flags attribute
            // was changed.
            if ((xFlags & XmlConfigNodeFlags.READONLY) != 0)
                return false;
            xFlags |= XmlConfigNodeFlags.READONLY;
            SetNodeFlags(xElem, xFlags);
			return true;
        }
        //------------------------------------------------------------
        public static bool SetNodeReadWrite(XmlElement xElem)
        {
			XmlConfigNodeFlags xFlags = GetNodeFlags(xElem);
            // Returns false when READONLY isn't set; otherwise only that bit is cleared.
            if ((xFlags & XmlConfigNodeFlags.READONLY) == 0)
                return false;
            xFlags &= ~XmlConfigNodeFlags.READONLY;
            SetNodeFlags(xElem, xFlags);
			return true;			
        }
        #endregion
        //============================================================
        #region Locking Functions
        public static bool IsNodeLocked_Name(XmlElement xElem)
        {
			XmlConfigNodeFlags xFlags = GetNodeFlags(xElem);
			return ((xFlags & XmlConfigNodeFlags.LOCKED_NAME) != 0);
        }
        //------------------------------------------------------------
        public static bool IsNodeLocked_Keys(XmlElement xElem)
        {
			XmlConfigNodeFlags xFlags = GetNodeFlags(xElem);
			return ((xFlags & XmlConfigNodeFlags.LOCKED_KEYS) != 0);
        }
        //------------------------------------------------------------
        public static bool IsNodeLocked_SubSections(XmlElement xElem)
        {
			XmlConfigNodeFlags xFlags = GetNodeFlags(xElem);
			return ((xFlags & XmlConfigNodeFlags.LOCKED_SUBSECTIONS) != 0);
        }
        //------------------------------------------------------------
        public static bool IsNodeLockedByParent(XmlElement xElem)
        {
            // The root has no configuration parent, so it is never locked this way. A section
            // follows its parent's LOCKED_SUBSECTIONS bit and a key follows its parent's
            // LOCKED_KEYS bit.
            if(IsRootNode(xElem))
                return false;
            if(IsSectionNode(xElem))
				return IsNodeLocked_SubSections((XmlElement)xElem.ParentNode);
            else if(IsKeyNode(xElem))
				return IsNodeLocked_Keys((XmlElement)xElem.ParentNode);
            // Any other element, such as a reserved node, is reported as locked.
            return true;
        }
        //------------------------------------------------------------
        public static bool IsNodeRenamable(XmlElement xElem)
        {
            // The node's own read-only and name-lock flags are checked before the parent's lock;
            // any one of them blocks renaming.
            if (IsNodeReadOnly(xElem))
                return false;
            if (IsNodeLocked_Name(xElem))
                return false;
            if (IsNodeLockedByParent(xElem))
                return false;
            return true;
        }
        //------------------------------------------------------------
        public static bool LockNode(XmlElement xElem, XmlConfigNodeLockFlags lockType)
        {
			XmlConfigNodeFlags xFlags = GetNodeFlags(xElem);
            // Returns false if any of the requested lock bits is already set, even when others in
            // lockType are not.
            if ((xFlags & (XmlConfigNodeFlags)lockType) != 0)
                return false;
            // Key and subsection locks are refused on elements other than sections and the root,
            // such as keys or reserved nodes; a name lock can go on any element.
            if(lockType == XmlConfigNodeLockFlags.LOCKED_KEYS || lockType == XmlConfigNodeLockFlags.LOCKED_SUBSECTIONS)
            {
                if(!IsSectionNode(xElem) && !IsRootNode(xElem))
                    return false;
            }
            xFlags |= (XmlConfigNodeFlags)lockType;
            SetNodeFlags(xElem, xFlags);
            return true;
        }
        //------------------------------------------------------------
        public static bool UnlockNode(XmlElement xElem, XmlConfigNodeLockFlags lockType)
        {
			XmlConfigNodeFlags xFlags = GetNodeFlags(xElem);
            // Returns false only when none of the lockType bits is set; otherwise all of them are
            // cleared at once.
            if ((xFlags & (XmlConfigNodeFlags)lockType) == 0)
                return false;
            xFlags &= ~(XmlConfigNodeFlags)lockType;
            SetNodeFlags(xElem, xFlags);
            return true;
        }
        #endregion
        //============================================================
        #region MergeModes Functions
        public static bool IsNodeMergeExclusive(XmlElement xNode)
        {
			XmlConfigNodeFlags infoFlags = GetNodeFlags(xNode);
            return (infoFlags & XmlConfigNodeFlags.MERGEMASK) == XmlConfigNodeFlags.MERGE_EXCLUSIVE;
        }
        public static bool IsNodeMergeInclusive(XmlElement xNode)
        {
			XmlConfigNodeFlags infoFlags = GetNodeFlags(xNode);
            return (infoFlags & XmlConfigNodeFlags.MERGEMASK) == XmlConfigNodeFlags.MERGE_INCLUSIVE;
        }
        public static bool IsNodeMergeReplace(XmlElement xNode)
        {
			XmlConfigNodeFlags infoFlags = GetNodeFlags(xNode);
            // Replace is the default, so a node with no bits under MERGEMASK, including one with
            // no flags attribute, is in replace mode.
            return (infoFlags & XmlConfigNodeFlags.MERGEMASK) == 0;
        }
        //------------------------------------------------------------
        public static bool SetNodeMergeMode(XmlElement xNode, XmlConfigNodeMergeModes mergeMode)
        {
			if(!IsSectionNode(xNode) && !IsRootNode(xNode))
				return false;	// It's only valid for Root and Section nodes
			XmlConfigNodeFlags infoFlags = GetNodeFlags(xNode);
			XmlConfigNodeFlags currentMergeBits = infoFlags & XmlConfigNodeFlags.MERGEMASK;
			// Asking for the mode already held returns false without writing.
			if(currentMergeBits == (XmlConfigNodeFlags)mergeMode)
                return false;
            // Both merge bits are cleared first so the new mode replaces the old one. A mode value
            // with neither bit set leaves the node in replace mode.
            infoFlags &= ~(XmlConfigNodeFlags.MERGE_EXCLUSIVE | XmlConfigNodeFlags.MERGE_INCLUSIVE);
            infoFlags |= (XmlConfigNodeFlags)mergeMode;
            SetNodeFlags(xNode, infoFlags);
			return true;
        }
        #endregion
        //============================================================
        #region Move & Remove Functions
        public static XmlElement MoveNode(XmlElement xParentNode, XmlElement xRefNode, XmlElement xMoveNode)
        {
            // A null reference appends the node at the end; otherwise it goes just before the
            // reference, which must already be a child of the new parent. AppendChild and
            // InsertBefore detach the node from any current parent first, so this both moves
            // existing nodes and places new ones.
            if (xRefNode == null)
                xParentNode.AppendChild(xMoveNode);
            else
            {
                if (xRefNode.ParentNode != xParentNode)
                    throw new Exception("Attemp to move a Key to a section using a non-sibling as a reference:" + GetNodeName(xRefNode));
                xParentNode.InsertBefore(xMoveNode, xRefNode);
            }
            return xMoveNode;
        }
        //------------------------------------------------------------
        public static XmlElement CopyNode(XmlElement xParentNode, XmlElement xRefNode, XmlElement xCopyNode)
        {
            // Clone on an element is a deep copy, so the copy brings its attributes, value text
            // and nested sections and keys; the original stays where it was.
            XmlElement newCopy = (XmlElement)xCopyNode.Clone();
            return MoveNode(xParentNode, xRefNode, newCopy);
        }
        //------------------------------------------------------------
        public static void RemoveNode(XmlElement xParentNode, XmlElement xRemoveNode)
        {
            // Throws rather than removing anything when the node is not a direct child of the
            // given parent.
            if (xRemoveNode.ParentNode != xParentNode)
                throw new Exception("Attemp to remove a node from the wrong parent:" + GetNodeName(xRemoveNode));
            xParentNode.RemoveChild(xRemoveNode);
        }
        #endregion
        //============================================================
        protected static XmlCharacterData FindFirstTextNode(XmlElement xKey)
        {
            // Scans the children in order and returns the first text or CDATA node, skipping child
            // elements, comments and whitespace nodes. Null means the key has no value, which
            // callers treat as "".
            XmlNode node = xKey.FirstChild;
            while (node != null)
            {
                if (node.NodeType == XmlNodeType.Text || node.NodeType == XmlNodeType.CDATA)
                    return (XmlCharacterData)node;
                node = node.NextSibling;
            }
            return null;
        }
        //------------------------------------------------------------
        public static XmlNode FindNodeByTypeAndName(XmlNode xmlRefNode, String type, String name)
        {
            // Only direct children are searched, in document order. A null name returns the first
            // child of that type; otherwise names must match exactly, case included, and the first
            // match wins when names repeat.
            XmlNode chNode = xmlRefNode.FirstChild;
            while (chNode != null)
            {
                if (chNode.Name == type)
                {
                    if (name == null)
                        return chNode;
                    if (name == GetNodeName((XmlElement)chNode))
                        return chNode;
                }
                chNode = chNode.NextSibling;
            }
            return null;
        }
        //------------------------------------------------------------
        public static XmlElement FindSectionByName(XmlElement xmlRefSection, String name)
        {
            return (XmlElement)FindNodeByTypeAndName(xmlRefSection, XmlConfigNodeTypes.SECTION, name);
        }
        //------------------------------------------------------------
        public static XmlElement FindKeyByName(XmlElement xmlRefSection, String name)
        {
            return (XmlElement)FindNodeByTypeAndName(xmlRefSection, XmlConfigNodeTypes.KEY, name);
        }
        //------------------------------------------------------------
		public static XmlConfigRegValueTypes GetKeyRegType(XmlElement xKey)
		{
            if (!IsKeyNode(xKey))
                throw new Exception("Attempt to retrieve type attribute from a non-Key node:" + GetNodeName(xKey));
            String keyType = GetNodeAttribute(xKey, XmlConfigAttrib.TYPE);      
            // A missing type attribute reads as REG_NONE; otherwise the attribute holds the enum's
            // integer value, and non-numeric text makes int.Parse throw.
            if(keyType == "")
				return XmlConfigRegValueTypes.REG_NONE;
            return (XmlConfigRegValueTypes)int.Parse(keyType);
		}
        //------------------------------------------------------------
        public static bool SetKeyRegType(XmlElement xKey, XmlConfigRegValueTypes type)
        {
            if (!IsKeyNode(xKey))
                throw new Exception("Attempt to set type attribute to a non-Key node:" + GetNodeName(xKey));
            // The type is stored as its integer value, matching what GetKeyRegType parses.
            return SetNodeAttribute(xKey, XmlConfigAttrib.TYPE, ((int)type).ToString());
        }
        //------------------------------------------------------------
		public static String GetKeyValueRaw(XmlElement xKey)
		{
            if (!IsKeyNode(xKey))
                throw new Exception("Attempt to retrieve Value from a non-Key node:" + GetNodeName(xKey));
            
            // Returns the stored text as is: no decryption and no list lookup, so for an encrypted
            // key this is the Base64 ciphertext.
            XmlCharacterData textNode = FindFirstTextNode(xKey);
            if(textNode != null)
                return textNode.Value;
			else
				return "";
		}
        //------------------------------------------------------------
        public static String GetKeyValue(XmlElement xKey)
        {
            // The raw value is read first, so a non-key node throws in GetKeyValueRaw before the
            // encryption test runs.
            String keyValue = GetKeyValueRaw(xKey);
            // If the node is encrypted it simply returns "**********"
            if (IsNodeEncrypted(xKey))
                return "**********";
            if (keyValue == "")
                return keyValue;
            // Check if the node has a Value to String table
            String[] valueTable = GetNodeList(xKey);
            // With no list attribute the stored value is returned unchanged. For example, list
            // "Off=0,On=1" with stored "1" gives "On", and a stored "2" with no match comes back
            // as "2".
            if (valueTable.GetLength(0) > 0)
            {
                // the format of each string is value=text
                foreach (String s in valueTable)
                {
                    // Each list entry has the form "text=value" and the value is looked up after
                    // the '='. pos > 0 means the text before '=' can't be empty. The whole value
                    // must match, so the stored value "1" does not match the entry "A=10".
                    int pos = s.IndexOf('=');
                    if (pos > 0 && s.Substring(pos + 1) == keyValue)
                    {
                        keyValue = s.Substring(0, pos);
                        break;  // We don't continue searching because we want to use the first value only
                    }
                }
            }
            return keyValue;
        }
        //------------------------------------------------------------
        public static bool SetKeyValue(XmlElement xKey, String newValue)
        {
            if (!IsKeyNode(xKey))
                throw new Exception("Attempt to set Value to a non-Key node:" + GetNodeName(xKey));

            // When the encrypted flag is set, the value is UTF-16 encoded, encrypted with the
            // class constant as password and stored as Base64. The text node therefore never holds
            // the clear value.
            if (IsNodeEncrypted(xKey))
            {
                try
                {
                    UnicodeEncoding ue = new UnicodeEncoding();
                    byte[] szPlainText = ue.GetBytes(newValue);
                    byte[] encBytes = Cryptography.Crypto.Encrypt(ENCRYPTION_PASSWORD, szPlainText);
                    newValue = System.Convert.ToBase64String(encBytes, 0, encBytes.Length);
                }
                catch (Exception ex)
                {
                    // An encryption failure is shown in a message box and returns false before the
                    // key's text is touched.
                    MessageBox.Show("Exception encrypting value:" + ex.ToString());
                    return false;
                }
            }
                
            XmlCharacterData textNode = FindFirstTextNode(xKey);
			// With no text child, a null or empty value adds nothing and returns false. A
			// non-empty value is prepended as a new text node, so FindFirstTextNode finds it
			// first.
			if (textNode == null)
			{
                if (newValue != null && newValue != "")
                {
                    textNode = xKey.OwnerDocument.CreateTextNode(newValue);
                    xKey.PrependChild(textNode);
                    return true;
                }
			}
            else if (textNode.Value != newValue)
            {
                textNode.Value = newValue;
                return true;
            }
			return false;		
        }
        //============================================================
        #region Add Key Function
        public static XmlElement AddNewKey(XmlElement xParentSection, XmlElement xRefKey, String KeyName, String KeyValue, String KeyDesc)
        {
            // Make sure the parent node is a Section
            if (!IsSectionNode(xParentSection) && !IsRootNode(xParentSection) && !IsReservedNode(xParentSection))
                throw new Exception("Attempt to add a Key to a non-Section node:" + GetNodeName(xParentSection));
            
            // Reserved nodes are accepted as parents here, unlike in the lock and merge-mode
            // helpers, which take only sections and the root.
            XmlElement xNewKey = xParentSection.OwnerDocument.CreateElement(XmlConfigNodeTypes.KEY);
            SetNodeAttribute(xNewKey, XmlConfigAttrib.NAME, KeyName);
            if (KeyDesc != null && KeyDesc != "")
                SetNodeAttribute(xNewKey, XmlConfigAttrib.DESC, KeyDesc);
            
            // The value text node is always created, even for an empty string. The finished key is
            // placed last through MoveNode, so a null xRefKey appends it and a non-sibling
            // reference throws.
            XmlText textNode = xParentSection.OwnerDocument.CreateTextNode(KeyValue);
            xNewKey.PrependChild(textNode);
            return MoveNode(xParentSection, xRefKey, xNewKey);
        }
        //------------------------------------------------------------
        public static bool ValidateKeyName(XmlElement xKey, String newName, out String errMsg)
        {
            if (!IsKeyNode(xKey))
                throw new Exception("Attempt to validate key name on a non-Key node:" + GetNodeName(xKey));

            errMsg = "";
            // Registry keys may keep an empty name but must be unique among sibling keys, compared
            // untrimmed and case-sensitively. Ordinary keys only need a non-blank trimmed name and
            // are not checked for duplicates.
            if (IsNodeRegEntry(xKey))
            {
                // Keys from registry can have empty names by default (no name)
                // I need to check that the key names doesn't exist
                XmlNode chNode = xKey.ParentNode.FirstChild;
                while (chNode != null)
                {
                    if (chNode != xKey && IsKeyNode(chNode))
                    {
                        if (GetNodeName((XmlElement)chNode) == newName)
                        {
                            errMsg = "The key name already exists";
                            return false;
                        }
                    }
                    chNode = chNode.NextSibling;
                }
            }
            else
            {
                // Just a regular key
                newName = newName.Trim();
                if (newName == "")
                {
                    errMsg = "A key name can't be blank";
                    return false;
                }
            }
            return true;
        }
        //------------------------------------------------------------
        public static long StringToLong(String szVal)
        {
            long longVal = 0;
            // Lowercasing lets a "0X" prefix match too. For example, "0x1F" gives 31, " 42 " gives
            // 42 and "" gives 0. Non-numeric text or values outside the long range throw, and
            // callers catch that.
            szVal = szVal.Trim().ToLower();
            if (szVal != "")
            {
                if (szVal.StartsWith("0x"))
                    longVal = Int64.Parse(szVal.Substring(2), System.Globalization.NumberStyles.HexNumber);
                else
                    longVal = Int64.Parse(szVal, System.Globalization.NumberStyles.Integer);
            }
            return longVal;
        }
        public static bool ValidateKeyValue(XmlElement xKey, String newValue, out String errMsg)
        {
            if (!IsKeyNode(xKey))
                throw new Exception("Attempt to validate key value on a non-Key node:" + GetNodeName(xKey));

            long val = 0;
            long min = 0;
            long max = 0;
            String vMin = GetNodeMin(xKey);
            String vMax = GetNodeMax(xKey);
            try
            {
                // Limit text that doesn't parse fails the whole validation before the new value is
                // looked at.
                min = StringToLong(vMin);
                max = StringToLong(vMax);
            }
            catch (Exception)
            {
                errMsg = "Min or Max limits are not valid numbers: " + vMin + "," + vMax;
                return false;
            }
            errMsg = "";
            bool bValidate = false;
            try
            {
                bool bMin = true;
                bool bMax = true;
                // An empty limit means no bound on that side. For example, min "1", max "10" and
                // value "12" gives bMin true and bMax false. With neither limit set, newValue is
                // not parsed here at all, so any text passes this stage.
                if (vMin != "")
                    bMin = StringToLong(newValue) >= min;
                if (vMax != "")
                    bMax = StringToLong(newValue) <= max;
                if (bMin && bMax)
                    bValidate = true;
            }
            catch (Exception)
            {
                // error in coversion are included here: so newValue = "asdf" has automatically bValidate = false
            }
            if (!bValidate)
            {
                // Builds messages such as "Value must be no less than 1 and no more than 10", or
                // "Value must be no more than 10" when only a maximum is set.
                errMsg = "Value must be";
                if (vMin != "")
                    errMsg += " no less than " + min.ToString();
                if (vMax != "")
                    errMsg += ((vMin != "") ? (" and ") : (" ")) + "no more than " + max.ToString();
                return false;
            }
            // additional validation if it's a registry key
            if (IsNodeRegEntry(xKey))
            {
                // Only REG_DWORD gets a further check: the value must parse and lie between 0 and
                // 4294967295. A parse failure is mapped to -1 so that it fails the same range
                // test, and other types pass.
                switch (GetKeyRegType(xKey))
                {
                    case XmlConfigRegValueTypes.REG_DWORD:
                        try
                        {
                            val = StringToLong(newValue);
                        }
                        catch (Exception)
                        {
                            val = -1;
                        }
                        if (val < 0 || val > UInt32.MaxValue)
                        {
                            errMsg = "Value is not a valid DWORD. Must be between 0 and " + UInt32.MaxValue.ToString();
                            return false;
                        }
                        break;
                    case XmlConfigRegValueTypes.REG_BINARY:
                        break;
                }
            }
            return true;
        }
        #endregion
        //============================================================
        #region Add Section Function
        public static XmlElement AddChildSection(XmlElement xParentSection, XmlElement xRefSection, String sectionName, String sectionDesc)
        {
            // Make sure the parent node is a Section
			if(!IsSectionNode(xParentSection) && !IsRootNode(xParentSection) && !IsReservedNode(xParentSection))
                throw new Exception("Attempt to add a child section to a non-Section node:" + GetNodeName(xParentSection));
			
            // The new section gets a name, an optional description and no flags. MoveNode places
            // it, so a null xRefSection appends it and a non-sibling reference throws.
            XmlElement xNewSect = xParentSection.OwnerDocument.CreateElement(XmlConfigNodeTypes.SECTION);
            SetNodeAttribute(xNewSect, XmlConfigAttrib.NAME, sectionName);
            if (sectionDesc != null && sectionDesc != "")
                SetNodeAttribute(xNewSect, XmlConfigAttrib.DESC, sectionDesc);
            return MoveNode(xParentSection, xRefSection, xNewSect);
        }
        //------------------------------------------------------------
        public static bool ValidateSectionName(XmlElement xSection, String newName, out String errMsg)
        {
            if (!IsSectionNode(xSection) && !IsRootNode(xSection))
                throw new Exception("Attempt to validate section name on a non-section node:" + GetNodeName(xSection));

            errMsg = "";
            // A registry section's name must be unique among sibling sections, compared untrimmed.
            // The blank check below then runs on that untrimmed name, so " " passes for a registry
            // section but fails for a standard one, whose name is trimmed first.
            if (IsNodeRegEntry(xSection))
            {
                // Sections expanded from the registry may share the parent with other sections,
                // so we need to prevent subsections with an existing name
                XmlNode chNode = xSection.ParentNode.FirstChild;
                while (chNode != null)
                {
                    if (chNode != xSection && IsSectionNode(chNode))
                    {
                        if (GetNodeName((XmlElement)chNode) == newName)
                        {
                            errMsg = "The section name already exists";
                            return false;
                        }
                    }
                    chNode = chNode.NextSibling;
                }
            }
            else
            {
                // standard section
                // just check it's not blank
                newName = newName.Trim();
            }
            if (newName == "")
            {
                errMsg = "A section name can't be blank";                       
                return false;
            }
            return true;
        }
        #endregion
        //============================================================
        #endregion
        #endregion
    }
	#endregion
}
