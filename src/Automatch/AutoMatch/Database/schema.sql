-- The AutoMatch database (PostgreSQL). The Avalon and Alexandria connection strings both point here.
DROP SCHEMA IF EXISTS public CASCADE;
CREATE SCHEMA public;

CREATE TABLE automatch_revision (minimum_revision int NOT NULL);

CREATE TABLE seller (
  seller_id int PRIMARY KEY,
  seller_name text NOT NULL,
  search_url text NOT NULL,            -- {0}: search term, {1}: postal code
  is_eligible boolean NOT NULL DEFAULT true,
  is_regional boolean NOT NULL DEFAULT false
);

CREATE TABLE seller_postal_code (
  seller_id int NOT NULL REFERENCES seller,
  postal_code text NOT NULL,
  PRIMARY KEY (seller_id, postal_code)
);

CREATE TABLE product (
  product_id int PRIMARY KEY,
  product_name text NOT NULL,
  upc text,
  mpn text,
  last_automatch timestamp,
  last_automatch_audit timestamp,
  queued_for_automatch boolean NOT NULL DEFAULT false
);

CREATE TABLE product_match (
  product_match_id serial PRIMARY KEY,
  product_id int NOT NULL REFERENCES product,
  seller_id int NOT NULL REFERENCES seller,
  postal_code text NOT NULL DEFAULT '',
  url text,
  price numeric(12, 2),
  match_points int,
  created_by_id int,
  content_store_id bigint,
  updated timestamp NOT NULL DEFAULT now(),
  UNIQUE (product_id, seller_id, postal_code)
);

CREATE TABLE client (
  user_affiliate_id int PRIMARY KEY,
  customer_name text NOT NULL
);

CREATE TABLE client_product (
  user_affiliate_id int NOT NULL REFERENCES client,
  product_id int NOT NULL REFERENCES product,
  tree_id text,
  tag text,
  PRIMARY KEY (user_affiliate_id, product_id)
);

CREATE TABLE client_seller (
  user_affiliate_id int NOT NULL REFERENCES client,
  seller_id int NOT NULL REFERENCES seller,
  PRIMARY KEY (user_affiliate_id, seller_id)
);

CREATE TABLE widget_configuration (
  widget_configuration_id int PRIMARY KEY,
  user_affiliate_id int NOT NULL REFERENCES client,
  configuration_name text NOT NULL
);

CREATE TABLE widget_configuration_seller (
  widget_configuration_id int NOT NULL REFERENCES widget_configuration,
  seller_id int NOT NULL REFERENCES seller,
  PRIMARY KEY (widget_configuration_id, seller_id)
);

CREATE TABLE widget_configuration_tag (
  widget_configuration_tag_id int PRIMARY KEY,
  widget_configuration_id int NOT NULL REFERENCES widget_configuration,
  tag text NOT NULL
);

CREATE TABLE widget_configuration_tag_seller (
  widget_configuration_tag_id int NOT NULL REFERENCES widget_configuration_tag,
  seller_id int NOT NULL REFERENCES seller,
  PRIMARY KEY (widget_configuration_tag_id, seller_id)
);

CREATE TABLE automatch_log (
  automatch_log_id serial PRIMARY KEY,
  product_id int NOT NULL REFERENCES product,
  seller_id int NOT NULL,
  process_id text,
  version text,
  external_ip text,
  batch_id int,
  started timestamp NOT NULL DEFAULT now(),
  ended timestamp,
  result_code int,
  recheck_matches boolean,
  match_count int
);

CREATE TABLE automatch_product_seller_last_updated (
  product_id int NOT NULL,
  seller_id int NOT NULL,
  content_store_id bigint,
  process_id text,
  external_ip text,
  batch_id int,
  result_code int,
  updated timestamp NOT NULL DEFAULT now(),
  PRIMARY KEY (product_id, seller_id)
);

CREATE TABLE emergency_match_queue (
  id serial PRIMARY KEY,
  product_id int NOT NULL,
  seller_id int NOT NULL
);

CREATE TABLE amazon_recheck_queue (
  id bigserial PRIMARY KEY,
  product_id int NOT NULL,
  seller_id int NOT NULL
);

CREATE TABLE fam_report (
  fam_report_id serial PRIMARY KEY,
  start_time timestamp,
  end_time timestamp,
  seller_id int,
  client_id int,
  all_client_products boolean,
  tree_id text,
  tag text,
  single_product_id text,
  is_all_sellers boolean,
  is_all_client_sellers boolean,
  is_widget_configured boolean,
  is_tag_seller boolean,
  is_single_seller boolean,
  is_audit boolean,
  is_bypass_threshold boolean,
  is_recheck_matches boolean,
  is_use_saved boolean,
  is_use_search boolean,
  time_between_call_in_seconds text,
  current_product_count int,
  number_of_matches_before int,
  percent_coverage_before numeric(9, 3),
  number_of_matches_after int,
  percent_coverage_after numeric(9, 3),
  matches_success_count int,
  matches_failed_count int,
  alexandria_content_store_item_id bigint
);

CREATE TABLE fam_report_update (
  fam_report_update_id serial PRIMARY KEY,
  fam_report_id int NOT NULL REFERENCES fam_report,
  product_id int,
  success boolean,
  debug_html text,
  product_match_id int,
  match_points int,
  error_message_id int
);

CREATE TABLE content_store (
  content_store_id bigserial PRIMARY KEY,
  content text,
  seller_id int,
  product_id int,
  product_match_id int,
  date_collected timestamp,
  ip_address text,
  url text
);
