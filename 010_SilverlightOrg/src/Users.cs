/*
 * Builds a tree of User objects from XML whose user elements name their manager, either lazily
 * from data.xml or all at once from nested XML. GetUsers loads root users and fills two levels
 * below a node, and PopulateChildren extends the tree below any node on demand.
 * GetNextNodeToRender walks the tree level by level, populating nodes as it goes and passing its
 * uncle result through CurrentUser. LoadData instead parses nested XML recursively, updating
 * MaxWidth and Count.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Collections.Generic;
using System.Text;
using System.Xml.Linq;

namespace SilverlightOrg
{
    public class Users
    {
        /// <summary>
        /// Queried by GetNextTwoLevel for every lookup, so it must hold a loaded document before
        /// any child population.
        /// </summary>
        XDocument usersXdoc;
        /// <summary>
        /// Holds the root users from GetUsers, or the whole nested tree from LoadData.
        /// </summary>
        List<User> usersList;
        /// <summary>
        /// Written by GetRightSideUncleNode as its result, then returned by GetNextNodeToRender.
        /// </summary>
        public User CurrentUser {get;set;}
  public List<User> UsersList
        {
            get
            {
                return usersList;
            }
        }
        /// <summary>
        /// MaxWidth and Count are changed only by GetUsersList and are not reset between LoadData
        /// calls.
        /// </summary>
        public int MaxWidth = 0;
        public int MaxDepth = 0;
        public int Count = 0;
        private int m_count = 0;
        public StringBuilder sb = new StringBuilder();

        public Users()
        {
        } 

        public void GetUsers(bool initial, User current)
        {
            if (usersXdoc == null)
            {
                usersXdoc = new XDocument();
            }
            // Every call rereads data.xml, so PopulateChildren rereads the file each time it runs.
            usersXdoc = XDocument.Load("data.xml");
            if (initial)
            {
                // A root is a user element whose manager attribute exists and is empty; elements
                // without the attribute are left out.
                usersList = usersXdoc.Element("users").Elements("user").
                    Where(user => user.Attribute("manager") != null && user.Attribute("manager").Value == string.Empty).
                    Select(user => new User()
                    {
                        UserName = user.Attribute("name").Value,

                        Properties = GetProperties(user.Attributes()),
                    }).
                    ToList();
                // Only the first root is expanded here.
                GetNextTwoLevel(usersList[0]);
            }
            else
            {
                GetNextTwoLevel(current);
            }
        }

        /// <summary>
        /// Matches children by comparing the manager attribute text with the parent's UserName.
        /// With no children yet, it attaches current's reports and their reports. Otherwise it
        /// queries again only for children still lacking reports. Example: A manages B and D, B
        /// manages C. The first call builds A→B→C and A→D. A later call skips B and requeries D.
        /// </summary>
        private void GetNextTwoLevel(User current)
        {

            if (current == null)
            {
                return ;
            }
            if (current.Children == null || current.Children.Count == 0)
            {
                var childrenUsers = usersXdoc.Element("users").Elements().
                      Where(el => el.Attribute("manager") != null && el.Attribute("manager").Value == current.UserName).ToList();
                foreach (var ui in childrenUsers)
                {
                    User u = new User();
                    u.UserName = ui.Attribute("name").Value;
                    u.Properties = GetProperties(ui.Attributes());
                    u.Parent = current;
                    // After the first Add the count is nonzero, so the list is created only for
                    // the first report.
                    if (current.Children == null || current.Children.Count == 0)
                    {
                        current.Children = new List<User>();
                    }
                    current.Children.Add(u);

                    //Level 2 children
                    var nextLevelChildrenUsers = usersXdoc.Element("users").Elements().
                            Where(el => el.Attribute("manager") != null && el.Attribute("manager").Value == u.UserName);
                    foreach (var nextChildUserEl in nextLevelChildrenUsers)
                    {
                        XElement nextChildUser = nextChildUserEl;
                        User nextUser = new User();
                        nextUser.UserName = nextChildUser.Attribute("name").Value;
                        nextUser.Properties = GetProperties(nextChildUser.Attributes());
                        nextUser.Parent = u;
                        if (u.Children == null)
                        {
                            u.Children = new List<User>();
                        }
                        u.Children.Add(nextUser);
                    }
                }
            }
            else
            {
                //Level 2
                foreach (User user in current.Children)
                {
                    if (user.Children == null || user.Children.Count == 0)
                    {
                        var childrenUsers = usersXdoc.Element("users").Elements().
                           Where(el => el.Attribute("manager") != null && el.Attribute("manager").Value == user.UserName);
                        foreach (var ui in childrenUsers)
                        {
                            XElement el = ui;
                            User u = new User();
                            u.UserName = el.Attribute("name").Value;
                            u.Properties = GetProperties(el.Attributes());
                            u.Parent = user;
                            if (user.Children == null)
                            {
                                user.Children = new List<User>();
                            }
                            user.Children.Add(u);

                        }
                    }

                }
            }
        }

        public void LoadInitialData()
        {
            GetUsers(true, null);
        }

        public void PopulateChildren(User current)
        {
            if(current != null )
            GetUsers(false, current);

        }

        /// <summary>
        /// Tries the next sibling, then the first child of any sibling, then the first child of a
        /// later uncle. Returns null for a node without a parent or when nothing remains. Depth and
        /// Index are read before Initialze may run.
        /// </summary>
        public User GetNextNodeToRender(User current)
        {
            int currentDepth = current.Depth;
            int currentIndex = current.Index;
            if (currentDepth < 0)
            {
                current.Initialze();
            }
            if (current.Parent != null && current.Parent.Children != null)
            {

                // Index serves as the position in Parent.Children. Example: with 3 siblings, Index
                // 1 gives 2 >= 2, so Children[2] is returned. Index 2 gives 2 >= 3, which is
                // false, so the search descends.
                if (current.Parent.Children.Count - 1 >= (currentIndex + 1))
                {
                    current = current.Parent.Children[currentIndex + 1];
                    return current;
                }
                else
                {
                    //Level0-Level1
                    foreach (User currUser in current.Parent.Children)
                    {
                        // Each sibling is populated from the start of the list before its children
                        // are checked, so the first sibling with reports wins.
                        PopulateChildren(currUser);
                        if (currUser.Children != null && currUser.Children.Count > 0)
                        {
                            current = currUser.Children[0];
                            return current;
                        }
                    }
                    //Level1-Level2
                    bool found = false;
                    // The result comes back through found and CurrentUser rather than a return
                    // value.
                    GetRightSideUncleNode(current, ref found);
                    if (found)
                    {
                        return CurrentUser;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Scans siblings of current.Parent that come after it and populates each. The first one
        /// with children sets CurrentUser to its first child. Example: parent Index 1 among 4
        /// grandparent children checks positions 2 and 3. If none match, it recurses one level up
        /// and stops where no grandparent exists.
        /// </summary>
        private void GetRightSideUncleNode(User current, ref bool found)
        {
            if (current != null && current.Parent != null && current.Parent.Parent != null)
            {
                int selIndex = current.Parent.Index;
                int newCount = 0;
                //Iterate oldest Nodes until found first children.
                List<User> usrs = current.Parent.Parent.Children;
                foreach (User user in usrs)
                {
                    if (newCount > selIndex)
                    {
                        PopulateChildren(user);
                        if (user.Children != null && user.Children.Count > 0)
                        {
                            found = true;
                            CurrentUser = user.Children[0];
                            return;
                        }
                    }
                    newCount++;
                }
                if (!found)
                {
                    GetRightSideUncleNode(current.Parent, ref found);
                }
            }
        }

        public void Change(User user)
        {
            user.UserName = "changed...";
        }

        public void LoadData(string xml)
        {
            usersXdoc = new XDocument();
            // Any failure is swallowed. A parse error leaves usersXdoc empty and usersList
            // unchanged. A missing attribute leaves usersList unchanged, though MaxWidth and Count
            // may already have moved.
            try
            {
                usersXdoc = XDocument.Parse(xml);
                usersList = GetUsersList(usersXdoc.Element("users"));
            }
            catch
            {
            }
        }

        /// <summary>
        /// Nested user elements become Children recursively; Parent is not set here. Count rises
        /// once per element visited, including leaves and the top element. Example: users holding
        /// two childless user elements gives Count 3 and MaxWidth 2.
        /// </summary>
        private List<User> GetUsersList(XElement element)
        {

            var users = element.
                Elements("user").
                Select(user => new User()
                {
                    Photo = user.Attribute("imageurl").Value,
                    UserName = user.Attribute("name").Value,
                    JobTitle = user.Attribute("jobtitle").Value,
                    Tel = user.Attribute("email").Value,
                    Properties = GetProperties(user.Attributes()),
                    Children = GetUsersList(user)
                }).ToList();
            if (MaxWidth < users.Count)
            {
                MaxWidth = users.Count;
            }
            Count ++;
            return users;
        }

        /// <summary>
        /// Keys are attribute local names. Dictionary.Add throws if two attributes share a local
        /// name in different namespaces.
        /// </summary>
        private IDictionary<string, string> GetProperties(IEnumerable<XAttribute> attribute)
        {
            IDictionary<string, string> dict = new Dictionary<string, string>();
            foreach (XAttribute item in attribute)
            {
                dict.Add(item.Name.LocalName, item.Value);
            }
            return dict;
        }
    }
}
