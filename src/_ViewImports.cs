using SOLRITRA.Web;
