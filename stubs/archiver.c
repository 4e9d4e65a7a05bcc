/*
 * Stand-in for the Windows archiver DLLs that LCTP binds (UNLHA32, UNZIP32, ZIP32J, UNRAR32,
 * UnGCA32, 7-ZIP32): one source, built under each name .NET looks for on Linux, that hands the
 * work to libarchive. UnGCA is only a plain stand-in, as nothing here reads GCA.
 */
#include <archive.h>
#include <archive_entry.h>
#include <fnmatch.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

/* The same layout as LCTP.INDIVIDUALINFO. */
typedef struct{
	unsigned dwOriginalSize,dwCompressedSize,dwCRC,uFlag,uOSType;
	unsigned short wRatio,wDate,wTime;
	char szFileName[513],dummy1[3],szAttribute[8],szMode[8];
}INDIVIDUALINFO;

/* An open archive, the entry reached in it and the pattern that FindFirst was given. */
typedef struct{
	struct archive *a;
	struct archive_entry *e;
	char file[1024],wild[513];
}ARC;

/* A command line split into words: the archive, the name patterns after it and the -r switch. */
typedef struct{
	char *buf,**names,*archive;
	int nnames,recurse;
}CMD;

static int running;

/* Words in double quotes stay whole; a one-letter first word is the command. */
static void parse(const char *s,CMD *c){
	char *p,*w;
	int first=1;
	c->buf=p=malloc(strlen(s)+1);
	c->names=malloc(sizeof(char*)*(strlen(s)+1));
	c->archive=NULL;
	c->nnames=c->recurse=0;
	while(*s){
		if(*s==' '){
			s++;
			continue;
		}
		w=p;
		if(*s=='"'){
			for(s++;*s&&*s!='"';)*p++=*s++;
			if(*s)s++;
		}
		else{
			while(*s&&*s!=' ')*p++=*s++;
		}
		*p++=0;
		if(*w=='-'){
			if(!strcmp(w,"-r"))c->recurse=1;
		}
		else if(!(first&&strlen(w)==1)){
			if(!c->archive)c->archive=w;
			else c->names[c->nnames++]=w;
		}
		first=0;
	}
}

static void done(CMD *c){
	free(c->buf);
	free(c->names);
}

static int match(CMD *c,const char *name){
	int i;
	for(i=0;i<c->nnames;i++){
		if(!fnmatch(c->names[i],name,0))return 1;
	}
	return !c->nnames;
}

static struct archive *openarc(const char *file){
	struct archive *a=archive_read_new();
	archive_read_support_filter_all(a);
	archive_read_support_format_all(a);
	if(file&&archive_read_open_filename(a,file,10240)==ARCHIVE_OK)return a;
	archive_read_free(a);
	return NULL;
}

/* Extracts the matching entries into the current directory. */
static int extract(const char *line,char *out,int size){
	CMD c;
	struct archive *a;
	struct archive_entry *e;
	int r=0,rc;
	parse(line,&c);
	if(size>0)*out=0;
	if(!(a=openarc(c.archive))){
		snprintf(out,size,"cannot open %s as an archive",c.archive?c.archive:"");
		done(&c);
		return 1;
	}
	while((rc=archive_read_next_header(a,&e))==ARCHIVE_OK){
		if(match(&c,archive_entry_pathname(e))&&archive_read_extract(a,e,ARCHIVE_EXTRACT_TIME)!=ARCHIVE_OK){
			snprintf(out,size,"%s",archive_error_string(a));
			r=1;
		}
	}
	if(rc!=ARCHIVE_EOF){
		snprintf(out,size,"%s",archive_error_string(a));
		r=1;
	}
	archive_read_free(a);
	done(&c);
	return r;
}

int Unlha(void *hwnd,const char *line,char *out,int size){
	int r;
	running=1;
	r=extract(line,out,size);
	running=0;
	return r;
}

int UnlhaGetRunning(void){
	return running;
}

int UnZip(void *hwnd,const char *line,char *out,int size){
	return extract(line,out,size);
}

int Unrar(void *hwnd,const char *line,char *out,int size){
	return extract(line,out,size);
}

int SevenZip(void *hwnd,const char *line,char *out,int size){
	return extract(line,out,size);
}

int UnGCA(void *hwnd,const char *line,char *out,int size){
	snprintf(out,size,"GCA is not read by this stand-in: nothing was extracted");
	return 1;
}

/* Writes the zip named first; the files and folders after it are relative to the current directory. */
int Zip(void *hwnd,const char *line,char *out,int size){
	CMD c;
	struct archive *w=archive_write_new(),*d;
	struct archive_entry *e;
	char data[8192];
	la_ssize_t n;
	int i,r=0,rc;
	parse(line,&c);
	if(size>0)*out=0;
	archive_write_set_format_zip(w);
	if(!c.archive||archive_write_open_filename(w,c.archive)!=ARCHIVE_OK){
		snprintf(out,size,"cannot write %s",c.archive?c.archive:"");
		r=1;
	}
	for(i=0;!r&&i<c.nnames;i++){
		d=archive_read_disk_new();
		e=archive_entry_new();
		rc=archive_read_disk_open(d,c.names[i]);
		while(rc==ARCHIVE_OK&&(rc=archive_read_next_header2(d,e))==ARCHIVE_OK){
			if(c.recurse)archive_read_disk_descend(d);
			archive_write_header(w,e);
			while((n=archive_read_data(d,data,sizeof(data)))>0)archive_write_data(w,data,n);
			archive_entry_clear(e);
		}
		if(rc!=ARCHIVE_EOF){
			snprintf(out,size,"%s",archive_error_string(d));
			r=1;
		}
		archive_entry_free(e);
		archive_read_free(d);
	}
	if(archive_write_free(w)!=ARCHIVE_OK)r=1;
	done(&c);
	return r;
}

/* The command line is "archive name": that entry is copied into buf. */
int UnlhaExtractMem(void *hwnd,const char *line,unsigned char *buf,unsigned size,int *time,unsigned short *attr,unsigned *written){
	CMD c;
	struct archive *a;
	struct archive_entry *e;
	unsigned got=0;
	la_ssize_t n;
	int r=1;
	parse(line,&c);
	a=openarc(c.archive);
	while(a&&r&&archive_read_next_header(a,&e)==ARCHIVE_OK){
		if(match(&c,archive_entry_pathname(e))){
			while(got<size&&(n=archive_read_data(a,buf+got,size-got))>0)got+=n;
			if(time)*time=(int)archive_entry_mtime(e);
			if(attr)*attr=(archive_entry_filetype(e)==AE_IFDIR?0x10:0x20)|!(archive_entry_perm(e)&0200);
			if(written)*written=got;
			r=0;
		}
	}
	if(a)archive_read_free(a);
	done(&c);
	return r;
}

int UnZipExtractMem(void *hwnd,const char *line,unsigned char *buf,unsigned size,int *time,unsigned short *attr,unsigned *written){
	return UnlhaExtractMem(hwnd,line,buf,size,time,attr,written);
}

static ARC *findstart(ARC *h,const char *wild){
	if(h->a)archive_read_free(h->a);
	h->a=openarc(h->file);
	h->e=NULL;
	snprintf(h->wild,sizeof(h->wild),"%s",wild?wild:"");
	return h;
}

static void *arcopen(const char *file){
	ARC *h;
	struct archive *a=openarc(file);
	if(!a)return NULL;
	h=calloc(1,sizeof(ARC));
	h->a=a;
	snprintf(h->file,sizeof(h->file),"%s",file);
	return h;
}

/* Goes on to the next entry that matches the pattern: 0 for an entry, -1 when there are no more. */
static int findnext(ARC *h,INDIVIDUALINFO *info){
	while(h->a&&archive_read_next_header(h->a,&h->e)==ARCHIVE_OK){
		if(!*h->wild||!fnmatch(h->wild,archive_entry_pathname(h->e),0)){
			info->dwOriginalSize=(unsigned)archive_entry_size(h->e);
			snprintf(info->szFileName,sizeof(info->szFileName),"%s",archive_entry_pathname(h->e));
			return 0;
		}
	}
	h->e=NULL;
	return -1;
}

static int arcclose(ARC *h){
	if(h->a)archive_read_free(h->a);
	free(h);
	return 0;
}

#define LISTING(P) \
	void *P##OpenArchive(void *hwnd,const char *file,unsigned mode){return arcopen(file);} \
	int P##FindFirst(ARC *h,const char *wild,INDIVIDUALINFO *info){return findnext(findstart(h,wild),info);} \
	int P##FindNext(ARC *h,INDIVIDUALINFO *info){return findnext(h,info);} \
	int P##GetFileName(ARC *h,char *buf,int size){snprintf(buf,size,"%s",h->e?archive_entry_pathname(h->e):"");return h->e?0:-1;} \
	unsigned P##GetOriginalSize(ARC *h){return h->e?(unsigned)archive_entry_size(h->e):0;} \
	unsigned P##GetWriteTime(ARC *h){return h->e?(unsigned)archive_entry_mtime(h->e):0;} \
	int P##CloseArchive(ARC *h){return arcclose(h);}

LISTING(Unlha)
LISTING(UnZip)
LISTING(Unrar)
