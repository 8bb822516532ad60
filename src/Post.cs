/*
 * Holds one bookmark as a plain mutable record of its address, description and tags. The setters
 * store values unchecked, nulls included, and Tags hands out the stored array itself, so edits to
 * that array show through.
 */
namespace del.icio.us.net {

    public class Post {

        private string url;

        private string description;

        private string[] tags;

        public string Url 
		{
            get 
			{
                return url;
            }
            set 
			{
                url = value;
            }
        }

        public string Description 
		{
            get 
			{
                return description;
            }
            set 
			{
                description = value;
            }
        }

        public string[] Tags 
		{
            get 
			{
                return tags;
            }
            set 
			{
                tags = value;
            }
        }

    }

}
